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

        #region Public Methods and Operators

        // Saves the picture shown now as a PNG file. A width or height of 0 keeps the aspect
        // ratio; both 0 keep the video's size. False when there is no picture to save.
        bool TakeSnapshot(string fileName, uint width, uint height);

        #endregion
    }
}
