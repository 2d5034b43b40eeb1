/*
 * Wraps a libvlc media so that a player can open it. BasicMedia builds it from a location such as
 * a stream URL, and MediaFromFile builds it from a file path. Both keep it in Handle, which
 * AudioPlayer.Open hands to the player, and disposing either one disposes that handle.
 */
namespace Implementation.Media
{
    using Declarations.Media;

    using LibVLCSharp.Shared;

    using VlcMedia = LibVLCSharp.Shared.Media;

    // A media opened from a URL such as a stream.
    internal class BasicMedia : IMedia
    {
        #region Constructors and Destructors

        public BasicMedia(LibVLC libVLC, string mrl)
            : this(new VlcMedia(libVLC, mrl, FromType.FromLocation))
        {
        }

        /// <summary>
        /// Shared by both public constructors, so each class picks through FromType how libvlc
        /// reads the MRL.
        /// </summary>
        protected BasicMedia(VlcMedia handle)
        {
            Handle = handle;
        }

        #endregion

        #region Properties

        internal VlcMedia Handle { get; private set; }

        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            Handle.Dispose();
        }

        #endregion
    }

    // A media opened from a file path.
    internal class MediaFromFile : BasicMedia, IMediaFromFile
    {
        #region Constructors and Destructors

        public MediaFromFile(LibVLC libVLC, string path)
            : base(new VlcMedia(libVLC, path, FromType.FromPath))
        {
        }

        #endregion

        #region Public Properties

        // libvlc reports -1 until it knows the length.
        public long Duration
        {
            get
            {
                return Handle.Duration;
            }
        }

        #endregion
    }
}
