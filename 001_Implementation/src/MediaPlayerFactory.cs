namespace Implementation
{
    using System;
    using System.IO;

    using Declarations;
    using Declarations.Media;
    using Declarations.Players;

    using Implementation.Media;
    using Implementation.Players;

    using LibVLCSharp.Shared;

    public class MediaPlayerFactory : IMediaPlayerFactory
    {
        #region Static Fields

        private static readonly object InitializeLock = new object();

        private static bool isInitialized;

        #endregion

        #region Fields

        private readonly LibVLC libVLC;

        #endregion

        #region Constructors and Destructors

        // args are libvlc's options. findLibvlc loads the libvlc of an installed VLC from its
        // folder under Program Files instead of the one beside the program (Windows only, and only
        // for the first factory, since libvlc is loaded once). enableDebugLogs makes libvlc log
        // verbosely.
        public MediaPlayerFactory(string[] args, bool findLibvlc, bool enableDebugLogs)
        {
            lock (InitializeLock)
            {
                if (!isInitialized)
                {
                    Core.Initialize(findLibvlc ? InstalledVlcFolder : null);
                    isInitialized = true;
                }
            }

            libVLC = new LibVLC(enableDebugLogs, args);
        }

        #endregion

        #region Properties

        private static string InstalledVlcFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "VideoLAN", "VLC");
            }
        }

        #endregion

        #region Public Methods and Operators

        public T CreatePlayer<T>() where T : IAudioPlayer
        {
            // An IAudioPlayer gets the plain player, an IVideoPlayer the one that draws video.
            IAudioPlayer player = typeof(T).IsAssignableFrom(typeof(AudioPlayer)) ? new AudioPlayer(libVLC) : new VideoPlayer(libVLC);
            return (T)player;
        }

        public T CreateMedia<T>(string mrl) where T : IMedia
        {
            // An IMedia is opened as a URL, an IMediaFromFile as a file path.
            IMedia media = typeof(T).IsAssignableFrom(typeof(BasicMedia)) ? new BasicMedia(libVLC, mrl) : new MediaFromFile(libVLC, mrl);
            return (T)media;
        }

        #endregion
    }
}
