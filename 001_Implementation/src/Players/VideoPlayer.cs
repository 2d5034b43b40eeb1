/*
 * Adds to AudioPlayer what only a video output needs: the window that libvlc draws into, whether
 * that window's keyboard and mouse input goes to libvlc, and snapshots. Each of these is passed
 * straight to the MediaPlayer that the base class holds.
 */
namespace Implementation.Players
{
    using System;

    using Declarations.Players;

    using LibVLCSharp.Shared;

    public class VideoPlayer : AudioPlayer, IVideoPlayer
    {
        #region Constructors and Destructors

        internal VideoPlayer(LibVLC libVLC)
            : base(libVLC)
        {
        }

        #endregion

        #region Public Properties

        public bool KeyInputEnabled
        {
            set
            {
                Player.EnableKeyInput = value;
            }
        }

        public bool MouseInputEnabled
        {
            set
            {
                Player.EnableMouseInput = value;
            }
        }

        public IntPtr WindowHandle
        {
            get
            {
                return Player.Hwnd;
            }

            set
            {
                Player.Hwnd = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        public bool TakeSnapshot(string fileName, uint width, uint height)
        {
            // The 0 is the number of the video output to capture, which is the first one.
            return Player.TakeSnapshot(0, fileName, width, height);
        }

        #endregion
    }
}
