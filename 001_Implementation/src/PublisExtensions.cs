/*
 * Lets code holding an IAudioPlayer set an equalizer by casting it to the concrete AudioPlayer and
 * forwarding the call.
 */
namespace Implementation
{
    using Declarations.Players;

    using Implementation.Players;

    public static class PublisExtensions
    {
        #region Public Methods and Operators

        public static void SetEqualizer(this IAudioPlayer player, Equalizer equalizer)
        {
            var audioPlayer = player as AudioPlayer;
            // A null player or any other IAudioPlayer implementation makes the cast yield null, so
            // this throws InvalidOperationException.
            if (audioPlayer == null)
            {
                throw new System.InvalidOperationException();
            }

            audioPlayer.SetEqualizer(equalizer);
        }

        #endregion
    }
}
