namespace Declarations.Media
{
    using System;

    public interface IMedia : IDisposable
    {
    }

    public interface IMediaFromFile : IMedia
    {
        #region Public Properties

        // Length in milliseconds; 0 or less while it is not known yet.
        long Duration { get; }

        #endregion
    }
}
