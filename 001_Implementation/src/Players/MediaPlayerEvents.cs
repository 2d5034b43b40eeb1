namespace Implementation.Players
{
    using System;
    using System.Threading.Tasks;

    using Declarations.Events;

    using LibVLCSharp.Shared;

    // Hands libvlc's player events on, one after another in the order they came, on the thread
    // pool: a handler may then call the player, which it must not do on libvlc's event thread.
    internal class MediaPlayerEvents : IMediaPlayerEvents
    {
        #region Fields

        private readonly MediaPlayer mediaPlayer;

        private readonly object queueLock = new object();

        private readonly object sender;

        private Task queue = Task.FromResult(0);

        #endregion

        #region Constructors and Destructors

        public MediaPlayerEvents(object sender, MediaPlayer mediaPlayer)
        {
            this.sender = sender;
            this.mediaPlayer = mediaPlayer;
            mediaPlayer.TimeChanged += OnTimeChanged;
            mediaPlayer.EndReached += OnEndReached;
            mediaPlayer.EncounteredError += OnEncounteredError;
            mediaPlayer.Playing += OnPlaying;
            mediaPlayer.Paused += OnPaused;
            mediaPlayer.Stopped += OnStopped;
        }

        #endregion

        #region Public Events

        public event EventHandler MediaEnded;

        public event EventHandler PlayerEncounteredError;

        public event EventHandler PlayerPaused;

        public event EventHandler PlayerPlaying;

        public event EventHandler PlayerStopped;

        public event EventHandler<MediaPlayerTimeChanged> TimeChanged;

        #endregion

        #region Methods

        // No more events come from libvlc. Those already queued are still raised, such as the
        // PlayerStopped of a Stop() just before.
        internal void Detach()
        {
            mediaPlayer.TimeChanged -= OnTimeChanged;
            mediaPlayer.EndReached -= OnEndReached;
            mediaPlayer.EncounteredError -= OnEncounteredError;
            mediaPlayer.Playing -= OnPlaying;
            mediaPlayer.Paused -= OnPaused;
            mediaPlayer.Stopped -= OnStopped;
        }

        private void Raise(Func<EventHandler> handler)
        {
            // The handler is read when the event is raised, so one added meanwhile is called too.
            Enqueue(() => handler()?.Invoke(sender, EventArgs.Empty));
        }

        private void Enqueue(Action raise)
        {
            lock (queueLock)
            {
                queue = queue.ContinueWith(previous => raise(), TaskScheduler.Default);
            }
        }

        private void OnEncounteredError(object s, EventArgs e)
        {
            Raise(() => PlayerEncounteredError);
        }

        private void OnEndReached(object s, EventArgs e)
        {
            Raise(() => MediaEnded);
        }

        private void OnPaused(object s, EventArgs e)
        {
            Raise(() => PlayerPaused);
        }

        private void OnPlaying(object s, EventArgs e)
        {
            Raise(() => PlayerPlaying);
        }

        private void OnStopped(object s, EventArgs e)
        {
            // libvlc also stops by itself after an end or an error, leaving the state Ended; only
            // a Stop() leaves it Stopped, and only that is passed on.
            if (mediaPlayer.State == VLCState.Stopped)
            {
                Raise(() => PlayerStopped);
            }
        }

        private void OnTimeChanged(object s, MediaPlayerTimeChangedEventArgs e)
        {
            var args = new MediaPlayerTimeChanged(e.Time);
            Enqueue(() => TimeChanged?.Invoke(sender, args));
        }

        #endregion
    }
}
