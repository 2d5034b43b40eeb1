/*
 * Drives one libvlc player for sound. The properties and Play, Pause and Stop pass straight
 * through to the MediaPlayer. A MediaPlayerEvents built beside it in the constructor forwards that
 * player's events to Events on the thread pool. Open only takes media that the factory made, since
 * it casts to BasicMedia to reach the handle. Dispose unhooks the events before it disposes the
 * player.
 */
namespace Implementation.Players
{
    using Declarations.Events;
    using Declarations.Media;
    using Declarations.Players;

    using Implementation.Media;

    using LibVLCSharp.Shared;

    public class AudioPlayer : IAudioPlayer
    {
        #region Fields

        private readonly MediaPlayerEvents events;

        #endregion

        #region Constructors and Destructors

        internal AudioPlayer(LibVLC libVLC)
        {
            Player = new MediaPlayer(libVLC);
            // This wrapper is passed as the sender, so handlers see the AudioPlayer and not the
            // libvlc player.
            events = new MediaPlayerEvents(this, Player);
        }

        #endregion

        #region Public Properties

        public IMediaPlayerEvents Events
        {
            get
            {
                return events;
            }
        }

        public bool IsSeekable
        {
            get
            {
                return Player.IsSeekable;
            }
        }

        public bool Mute
        {
            get
            {
                return Player.Mute;
            }

            set
            {
                Player.Mute = value;
            }
        }

        public long Time
        {
            get
            {
                return Player.Time;
            }
        }

        public int Volume
        {
            get
            {
                return Player.Volume;
            }

            set
            {
                Player.Volume = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Protected so that VideoPlayer can set its window and input options on this same player.
        /// </summary>
        protected MediaPlayer Player { get; private set; }

        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            // Unhooked before the player is disposed, so no new event is queued from a disposed
            // player.
            events.Detach();
            Player.Dispose();
        }

        public void Open(IMedia media)
        {
            // An IMedia that MediaPlayerFactory did not build fails this cast.
            Player.Media = ((BasicMedia)media).Handle;
        }

        public void Pause()
        {
            Player.Pause();
        }

        public void Play()
        {
            Player.Play();
        }

        public void SetEqualizer(Implementation.Equalizer equalizer)
        {
            Player.SetEqualizer(equalizer.Handle);
        }

        public void Stop()
        {
            Player.Stop();
        }

        #endregion
    }
}
