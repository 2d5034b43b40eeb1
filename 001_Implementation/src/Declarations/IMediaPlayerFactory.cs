namespace Declarations
{
    using Declarations.Media;
    using Declarations.Players;

    public interface IMediaPlayerFactory
    {
        #region Public Methods and Operators

        // IVideoPlayer gives a player that draws into a window, IAudioPlayer one without.
        T CreatePlayer<T>() where T : IAudioPlayer;

        // IMedia opens a stream URL, IMediaFromFile a file path.
        T CreateMedia<T>(string mrl) where T : IMedia;

        #endregion
    }
}
