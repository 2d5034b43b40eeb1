/*
 * Tells playlist files and video files apart by extension alone, ignoring case. A name without an
 * extension is neither.
 */
using System;
using System.IO;
using System.Linq;

namespace PlayoutHDMI {
    public static class VideoFiles {
        // The extensions of MainWindow's add-file filter.
        public static readonly string[] Extensions = { ".m2v", ".m4v", ".mpg", ".mpeg2", ".divx", ".dv", ".m1v", ".m2ts", ".mkv", ".mov", ".mp4", ".ts", ".vob", ".avi", ".wmv" };

        public static bool isPlaylistFile(string fileName) {
            return string.Equals(Path.GetExtension(fileName), ".playlist", StringComparison.OrdinalIgnoreCase);
        }

        public static bool isVideoFile(string fileName) {
            // Entries keep their leading dot because Path.GetExtension returns it, as in .mp4.
            return Extensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
        }
    }
}
