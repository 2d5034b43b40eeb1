namespace Declarations.Players
{
    using System;

    using Declarations.Events;
    using Declarations.Media;

    public interface IAudioPlayer : IDisposable
    {
        #region Public Properties

        // Volume in percent.
        int Volume { get; set; }

        bool Mute { get; set; }

        // Playback time in milliseconds.
        long Time { get; }

        bool IsSeekable { get; }

        IMediaPlayerEvents Events { get; }

        #endregion

        #region Public Methods and Operators

        void Open(IMedia media);

        void Play();

        // Toggles between paused and playing.
        void Pause();

        void Stop();

        #endregion
    }

    public interface IVideoPlayer : IAudioPlayer
    {
        #region Public Properties

        // The window the video is drawn into.
        IntPtr WindowHandle { get; set; }

        bool KeyInputEnabled { set; }

        bool MouseInputEnabled { set; }

        #endregion
    }
}
