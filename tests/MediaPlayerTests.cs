/*
 * Drives the libvlc wrapper as MainWindow does: the factory makes a video player, media is opened
 * and played, and each test waits on the player's events with a timeout. The constructor gives
 * each test a fresh temporary WAV file and player, and Dispose releases both. Signal turns an
 * event subscription into a wait handle that the assertions block on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Declarations;
using Declarations.Events;
using Declarations.Media;
using Declarations.Players;
using Implementation;
using Xunit;

namespace PlayoutHDMI.Tests {
    // Plays a short WAV through the library as MainWindow does, with libvlc's dummy outputs.
    public class MediaPlayerTests : IDisposable {
        /// <summary>
        /// FilePlaysToItsEnd expects the media's Duration within 100 ms of this, that is 1400 to
        /// 1600.
        /// </summary>
        private const int WavMilliseconds = 1500;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// A new GUID name per test instance keeps tests from sharing files. The picture and
        /// snapshot files reuse it with other extensions.
        /// </summary>
        private readonly string wavFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
        /// <summary>
        /// image-duration=10 keeps a still picture playing for 10 seconds, leaving the snapshot
        /// loop time to catch a frame.
        /// </summary>
        private readonly IMediaPlayerFactory factory = new MediaPlayerFactory(new[] { "--ignore-config", "--aout=dummy", "--vout=dummy", "--image-duration=10" }, false, false);
        private readonly IVideoPlayer player;

        public MediaPlayerTests() {
            WriteWav(wavFile, WavMilliseconds);
            player = factory.CreatePlayer<IVideoPlayer>();
        }

        public void Dispose() {
            player.Dispose();
            File.Delete(wavFile);
        }

        // A mono 16-bit PCM sine tone at 8 kHz.
        private static void WriteWav(string path, int milliseconds) {
            // At 8000 samples a second, 1500 ms gives 12000 samples, which is 24000 bytes of data.
            int samples = 8000 * milliseconds / 1000;
            using(var writer = new BinaryWriter(File.Create(path))) {
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                // RIFF chunk size is the 36 header bytes after this field plus the data: 36 +
                // 24000 = 24036.
                writer.Write(36 + samples * 2);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                // The fmt chunk holds 16 bytes: PCM format 1, one channel, 8000 Hz, 16000 bytes a
                // second, 2-byte frames and 16 bits a sample.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(samples * 2);
                for(int i = 0; i < samples; i++) {
                    // A 440 Hz sine with a peak of 8000, well inside the 16-bit range.
                    writer.Write((short)(Math.Sin(i * 2 * Math.PI * 440 / 8000) * 8000));
                }
            }
        }

        // A 16 x 16 picture, 24 bits a pixel.
        private static void WriteBmp(string path) {
            using(var writer = new BinaryWriter(File.Create(path))) {
                writer.Write(new[] { 'B', 'M' });
                // File size is 54 header bytes plus 16 rows of 48 bytes, 822 in all. Because 48 is
                // a multiple of 4, the rows need no padding.
                writer.Write(54 + 16 * 16 * 3);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(16);
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)24);
                // The rest of the 40-byte info header, compression through colour counts, is left
                // zero.
                writer.Write(new byte[24]);
                for(int i = 0; i < 16 * 16; i++) {
                    // Pixels are stored blue, green, red. Blue is 200, green rises across each row
                    // and red rises from row to row.
                    writer.Write(new byte[] { 200, (byte)(i % 16 * 16), (byte)(i / 16 * 16) });
                }
            }
        }

        /// <summary>
        /// The returned handle is set by the first raise of the event that subscribe attaches to,
        /// and it stays set.
        /// </summary>
        private static ManualResetEventSlim Signal(Action<EventHandler> subscribe) {
            var signal = new ManualResetEventSlim();
            subscribe((s, e) => signal.Set());
            return signal;
        }

        [Fact]
        public void FilePlaysToItsEnd() {
            var playing = Signal(h => player.Events.PlayerPlaying += h);
            var ended = Signal(h => player.Events.MediaEnded += h);
            var stopped = Signal(h => player.Events.PlayerStopped += h);
            var timeChanged = new ManualResetEventSlim();
            player.Events.TimeChanged += (s, e) => timeChanged.Set();
            var media = factory.CreateMedia<IMediaFromFile>(wavFile);
            player.Open(media);
            player.Play();

            Assert.True(playing.Wait(Timeout));
            Assert.True(timeChanged.Wait(Timeout));
            Assert.True(ended.Wait(Timeout));
            Assert.InRange(media.Duration, WavMilliseconds - 100, WavMilliseconds + 100);
            // libvlc stops by itself after the end; MainWindow must not take that for a Stop().
            Assert.False(stopped.Wait(TimeSpan.FromSeconds(1)));
            player.Stop();
            Assert.True(stopped.Wait(Timeout));
            media.Dispose();
        }

        [Fact]
        public void PauseFromPlayingHandlerAndStopRaiseTheirEvents() {
            // MainWindow pauses a cued clip from inside its PlayerPlaying handler.
            player.Events.PlayerPlaying += (s, e) => player.Pause();
            var paused = Signal(h => player.Events.PlayerPaused += h);
            var stopped = Signal(h => player.Events.PlayerStopped += h);
            player.Open(factory.CreateMedia<IMediaFromFile>(wavFile));
            player.Play();

            Assert.True(paused.Wait(Timeout));
            Assert.True(player.IsSeekable);
            // Output_Off disposes the player right after Stop(); the PlayerStopped still arrives.
            player.Stop();
            player.Dispose();
            // The wait comes after Dispose, so PlayerStopped must already have been raised by
            // Stop() or be delivered after disposal.
            Assert.True(stopped.Wait(Timeout));
        }

        [Fact]
        public void MissingFileRaisesError() {
            var error = Signal(h => player.Events.PlayerEncounteredError += h);
            // Opening a path that does not exist does not throw. The failure arrives only as
            // PlayerEncounteredError once Play() runs.
            player.Open(factory.CreateMedia<IMediaFromFile>(wavFile + ".missing"));
            player.Play();

            Assert.True(error.Wait(Timeout));
        }

        [Fact]
        public void StreamUrlPlays() {
            var ended = Signal(h => player.Events.MediaEnded += h);
            player.Open(factory.CreateMedia<IMedia>(new Uri(wavFile).AbsoluteUri));
            player.Play();

            Assert.True(ended.Wait(Timeout));
        }

        [Fact]
        public void SnapshotOfAPictureIsAPngFile() {
            string pictureFile = Path.ChangeExtension(wavFile, ".bmp");
            string snapshotFile = Path.ChangeExtension(wavFile, ".png");
            WriteBmp(pictureFile);
            var playing = Signal(h => player.Events.PlayerPlaying += h);
            player.Open(factory.CreateMedia<IMediaFromFile>(pictureFile));
            player.Play();
            Assert.True(playing.Wait(Timeout));

            // The picture reaches the video output a little after playback starts.
            DateTime deadline = DateTime.Now + Timeout;
            // TakeSnapshot returns false until a frame can be written, so it is retried every 100
            // ms until it succeeds or the deadline passes.
            while(!player.TakeSnapshot(snapshotFile, 0, 0) && DateTime.Now < deadline) {
                Thread.Sleep(100);
            }
            player.Stop();
            // Checks the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(snapshotFile).Take(4));
            File.Delete(pictureFile);
            File.Delete(snapshotFile);
        }

        [Fact]
        public void SetEqualizerTakesOnlyTheLibrarysPlayers() {
            IAudioPlayer audioPlayer = factory.CreatePlayer<IAudioPlayer>();
            audioPlayer.SetEqualizer(new Equalizer());
            player.SetEqualizer(new Equalizer());
            audioPlayer.Dispose();

            // A null player and a player the library did not create both give
            // InvalidOperationException, not a null reference error.
            Assert.Throws<InvalidOperationException>(() => ((IAudioPlayer)null).SetEqualizer(new Equalizer()));
            Assert.Throws<InvalidOperationException>(() => new ForeignPlayer().SetEqualizer(new Equalizer()));
        }

        // An IAudioPlayer that is not the library's own.
        private class ForeignPlayer : IAudioPlayer {
            public int Volume { get; set; }
            public bool Mute { get; set; }
            public long Time { get { return 0; } }
            public bool IsSeekable { get { return false; } }
            public IMediaPlayerEvents Events { get { return null; } }
            public void Open(IMedia media) { }
            public void Play() { }
            public void Pause() { }
            public void Stop() { }
            public void Dispose() { }
        }
    }
}
