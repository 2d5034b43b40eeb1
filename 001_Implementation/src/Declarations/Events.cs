namespace Declarations.Events
{
    using System;

    // The events are raised in order on a thread pool thread, never on libvlc's own event thread,
    // so a handler may call the player.
    public interface IMediaPlayerEvents
    {
        #region Public Events

        event EventHandler<MediaPlayerTimeChanged> TimeChanged;

        event EventHandler MediaEnded;

        event EventHandler PlayerEncounteredError;

        event EventHandler PlayerPlaying;

        event EventHandler PlayerPaused;

        event EventHandler PlayerStopped;

        #endregion
    }

    public class MediaPlayerTimeChanged : EventArgs
    {
        #region Constructors and Destructors

        public MediaPlayerTimeChanged(long newTime)
        {
            NewTime = newTime;
        }

        #endregion

        #region Public Properties

        // The new playback time in milliseconds.
        public long NewTime { get; private set; }

        #endregion
    }
}
