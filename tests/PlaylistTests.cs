/*
 * Checks Playlist and PlaylistItem through the calls MainWindow makes. NewPlaylist builds a
 * playlist named News with numbered clips. Write and Read turn it into a saved document (a
 * Playlists wrapper) or an exported one (a bare Playlist) and back. The tests then compare fields,
 * documents and indexes. Durations and positions are in tenths of a second: FormatDuration turns
 * 36015 into 01:00:01.5.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace PlayoutHDMI.Tests {
    // Playlists as MainWindow saves, exports, loads, imports and plays them.
    public class PlaylistTests {
        private static Playlist NewPlaylist(params int[] durations) {
            var playlist = new Playlist();
            playlist.Name = "News";
            foreach(int duration in durations) {
                // Each clip is numbered by the item count before it is added, giving Clip 0 with
                // clip0.mp4, Clip 1 with clip1.mp4, and so on.
                playlist.AddItem(new PlaylistItem("Clip " + playlist.Items.Count, @"C:\Videos\clip" + playlist.Items.Count + ".mp4", duration));
            }
            return playlist;
        }

        // Writes the document as MainWindow's Save (<Playlists>) or Export (<Playlist>) does.
        private static string Write(Playlist playlist, bool isExport) {
            var text = new StringWriter();
            var writer = new XmlTextWriter(text);
            writer.WriteStartDocument();
            if(!isExport) {
                writer.WriteStartElement("Playlists");
            }
            // isExport decides whether thumbnail file names are written. A save also needs the
            // Playlists wrapper written around it.
            playlist.ToXML(writer, isExport);
            if(!isExport) {
                writer.WriteEndElement();
            }
            writer.WriteEndDocument();
            writer.Close();
            return text.ToString();
        }

        // Reads the document as MainWindow's Load or Import does.
        private static Playlist Read(string xml, bool isExport) {
            var document = new XmlDocument();
            // With no resolver, no external DTD or entity is fetched while loading.
            document.XmlResolver = null;
            document.LoadXml(xml);
            // A saved document holds its playlists under one Playlists element, and only the first
            // is read here.
            return new Playlist(isExport ? document.SelectSingleNode("Playlist") : document.SelectSingleNode("Playlists").SelectNodes("Playlist")[0]);
        }

        [Fact]
        public void SaveAndLoadKeepEveryField() {
            // Durations 150 and 0: one known, one not yet known.
            Playlist playlist = NewPlaylist(150, 0);
            playlist.Loop = true;
            playlist.SwitcherButton = 3;
            playlist._IsDeleteAfterStart = true;
            playlist._IsSkippedOnPrevNext = true;
            playlist.Schedule = new DateTime(2026, 12, 24, 18, 30, 5);
            playlist.AddItem(new PlaylistItem("Live", "udp://@:1234", 600));
            // Only the stream's volume changes; the file clips keep the default 100.
            playlist.Items[2].Volume = 40;

            string saved = Write(playlist, false);
            Playlist loaded = Read(saved, false);

            Assert.Equal("News", loaded.Name);
            Assert.True(loaded.Loop);
            Assert.Equal(3, loaded.SwitcherButton);
            Assert.True(loaded._IsDeleteAfterStart);
            Assert.True(loaded._IsSkippedOnPrevNext);
            Assert.Equal(playlist.Schedule, loaded.Schedule);
            Assert.Equal(new[] { "Clip 0", "Clip 1", "Live" }, loaded.Items.Select(item => item.Name));
            Assert.Equal(playlist.Items.Select(item => item.MRL), loaded.Items.Select(item => item.MRL));
            Assert.Equal(new[] { 150, 0, 600 }, loaded.Items.Select(item => item.Duration));
            Assert.Equal(new[] { 100, 100, 40 }, loaded.Items.Select(item => item.Volume));
            // After loading, Index is each item's position in Items.
            Assert.Equal(new[] { 0, 1, 2 }, loaded.Items.Select(item => item.Index));
            // Saved again, it is the same document, thumbnail file names included.
            Assert.Equal(saved, Write(loaded, false));
        }

        [Fact]
        public void ExportLeavesOutThumbnailsAndImports() {
            Playlist playlist = NewPlaylist(150);
            Assert.Contains("Thumbnail=", Write(playlist, false));

            string exported = Write(playlist, true);
            Assert.DoesNotContain("Thumbnail", exported);
            Playlist imported = Read(exported, true);
            Assert.Equal("Clip 0", imported.Items.Single().Name);
            // An export carries no schedule back.
            Assert.Null(imported.Schedule);
            // Saving the imported playlist writes thumbnail names again.
            Assert.Contains("Thumbnail=", Write(imported, false));
        }

        [Fact]
        public void CloneIsIndependent() {
            Playlist playlist = NewPlaylist(100, 200, 300);
            string before = Write(playlist, false);

            var clone = (Playlist)playlist.Clone();
            clone.Name = "Copy";
            clone.Loop = true;
            clone.Items[0].Name = "Renamed";
            clone.Items[0].Volume = 10;
            clone.MoveItemDown(0);
            clone.RemoveItem(2);
            clone.AddItem(new PlaylistItem("New", "rtsp://camera/stream", 0));

            // The original still writes the same document, so editing the clone changed none of
            // its fields or items.
            Assert.Equal(before, Write(playlist, false));
        }

        [Fact]
        public void ScheduleStartsOnlyAtItsSecond() {
            Playlist playlist = NewPlaylist(100);
            var start = new DateTime(2026, 12, 24, 18, 30, 5);
            // Without a schedule, no time matches.
            Assert.False(playlist.CheckSchedule(start));

            playlist.Schedule = start;
            Assert.True(playlist.CheckSchedule(start));
            Assert.False(playlist.CheckSchedule(start.AddSeconds(-1)));
            Assert.False(playlist.CheckSchedule(start.AddSeconds(1)));
            // The date counts too: the same time a day later does not match.
            Assert.False(playlist.CheckSchedule(start.AddDays(1)));
        }

        [Fact]
        public void MovesAndRemovesKeepIndexesAndCurrentClip() {
            Playlist playlist = NewPlaylist(100, 200, 300);
            PlaylistItem current = playlist.Items[1];
            playlist.CurrentClipIndex = 1;

            // The current clip moves, another moves past it, and one moves into its place.
            playlist.MoveItemUp(1);
            // Starting from Clip 0, Clip 1, Clip 2 with index 1 current, moving it up gives Clip
            // 1, Clip 0, Clip 2 and index 0.
            Assert.Same(current, playlist.Items[playlist.CurrentClipIndex]);
            playlist.MoveItemDown(1);
            // Moving Clip 0 down past it gives Clip 1, Clip 2, Clip 0, and the index stays 0.
            Assert.Same(current, playlist.Items[playlist.CurrentClipIndex]);
            playlist.MoveItemUp(1);
            // Moving Clip 2 up into its place gives Clip 2, Clip 1, Clip 0 and index 1.
            Assert.Same(current, playlist.Items[playlist.CurrentClipIndex]);
            // The first item cannot move up, the last cannot move down.
            playlist.MoveItemUp(0);
            playlist.MoveItemDown(2);
            Assert.Equal(new[] { "Clip 2", "Clip 1", "Clip 0" }, playlist.Items.Select(item => item.Name));
            Assert.Equal(new[] { 0, 1, 2 }, playlist.Items.Select(item => item.Index));

            playlist.RemoveItem(0);
            // Removing an item before the current one shifts the index from 1 to 0. Removing one
            // after it leaves the index alone.
            Assert.Same(current, playlist.Items[playlist.CurrentClipIndex]);
            playlist.RemoveItem(1);
            Assert.Same(current, playlist.Items[playlist.CurrentClipIndex]);
            Assert.Equal(new[] { 0 }, playlist.Items.Select(item => item.Index));
            // Removing the current clip leaves none current.
            playlist.RemoveItem(0);
            Assert.Equal(-1, playlist.CurrentClipIndex);
        }

        [Fact]
        public void TotalsAndPositionsAddUp() {
            Playlist playlist = NewPlaylist(100, 0, 300);
            // 100 + 0 + 300.
            Assert.Equal(400, playlist.Duration);

            // A clip's duration becomes known while it plays.
            playlist.CurrentClipIndex = 1;
            playlist.CurrentClipPosition = 50;
            playlist.Items[1].Duration = 200;
            playlist.Arrange();
            // After the second clip's 0 becomes 200 and Arrange runs, the total is 100 + 200 + 300
            // = 600.
            Assert.Equal(600, playlist.Duration);
            // The clips before the current one plus the position within it: 100 + 50 = 150.
            Assert.Equal(150, playlist.PlaylistPosition);

            playlist.CurrentClipIndex = 2;
            // Clips 0 and 1 add 100 + 200, plus the same 50, giving 350, shown as 35.0 seconds.
            Assert.Equal(350, playlist.PlaylistPosition);
            Assert.Equal("00:00:35.0", PlaylistItem.FormatDuration(playlist.PlaylistPosition));
            Assert.Equal("01:00:01.5", PlaylistItem.FormatDuration(36015));
        }

        [Fact]
        public void CanCueFollowsTheOutput() {
            Playlist playlist = NewPlaylist(100, 200);
            playlist.CanCue(true);
            // CanCue sets IsCueEnabled on every item to the value given.
            Assert.All(playlist.Items, item => Assert.True(item.IsCueEnabled));
            playlist.CanCue(false);
            Assert.All(playlist.Items, item => Assert.False(item.IsCueEnabled));
        }

        [Fact]
        public void StreamIsToldFromFile() {
            foreach(string url in new[] { "http://server/live.ts", "udp://@:1234", "rtsp://camera/stream", "file:///C:/Videos/clip.mp4" }) {
                Assert.True(new PlaylistItem("URL", url, 0).IsStream, url);
            }
            foreach(string path in new[] { @"C:\Videos\clip.mp4", @"\\server\share\clip.mov", "/home/user/clip.mkv" }) {
                // Local, UNC and Unix-style paths count as files.
                Assert.False(new PlaylistItem("File", path, 0).IsStream, path);
            }
        }

        [Fact]
        public void FileTypesAreCheckedByExtension() {
            // An upper-case .PLAYLIST still matches.
            Assert.True(VideoFiles.isPlaylistFile(@"C:\Playlists\News.PLAYLIST"));
            Assert.False(VideoFiles.isPlaylistFile(@"C:\Playlists\News.xml"));
            Assert.True(VideoFiles.isVideoFile(@"C:\Videos\clip.MP4"));
            Assert.True(VideoFiles.isVideoFile(@"C:\Videos\clip.m2ts"));
            Assert.False(VideoFiles.isVideoFile(@"C:\Videos\clip.txt"));
            // A playlist file is not taken for a video file.
            Assert.False(VideoFiles.isVideoFile(@"C:\Playlists\News.playlist"));
        }
    }
}
