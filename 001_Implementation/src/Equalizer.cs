namespace Implementation
{
    // A flat equalizer, applied with SetEqualizer. Build it once a MediaPlayerFactory has loaded
    // libvlc.
    public class Equalizer
    {
        #region Constructors and Destructors

        public Equalizer()
        {
            Handle = new LibVLCSharp.Shared.Equalizer();
        }

        #endregion

        #region Properties

        internal LibVLCSharp.Shared.Equalizer Handle { get; private set; }

        #endregion
    }
}
