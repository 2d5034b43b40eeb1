using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace PlayoutHDMI {
    public class PlaylistItem : INotifyPropertyChanged {
        private string name;
        private int duration;
        private int volume = 100;
        private bool isError;
        private bool isCueEnabled;
        // The thumbnail's file name in the data folder. It is saved, but not exported, since only
        // this machine has the file. An item without one gets a new name.
        private string thumbnailName = Guid.NewGuid().ToString("N") + ".png";

        public PlaylistItem(string name, string mrl, int duration) {
            this.name = name;
            this.MRL = mrl;
            this.duration = duration;
        }

        public PlaylistItem(XmlElement element) : this(element.GetAttribute("Name"), element.GetAttribute("MRL"), XmlConvert.ToInt32(element.GetAttribute("Duration"))) {
            volume = XmlConvert.ToInt32(element.GetAttribute("Volume"));
            if(element.HasAttribute("Thumbnail")) {
                thumbnailName = element.GetAttribute("Thumbnail");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string MRL { get; private set; }

        // Length in tenths of a second. 0 means not known yet.
        public int Duration {
            get { return duration; }
            set { duration = value; OnPropertyChanged("Duration"); }
        }

        // Player volume in percent.
        public int Volume {
            get { return volume; }
            set { volume = value; OnPropertyChanged("Volume"); }
        }

        public bool IsError {
            get { return isError; }
            set { isError = value; OnPropertyChanged("IsError"); }
        }

        // Set by Playlist.CanCue: the item can be cued while the output is on.
        public bool IsCueEnabled {
            get { return isCueEnabled; }
            set { isCueEnabled = value; OnPropertyChanged("IsCueEnabled"); }
        }

        // The item's place in its playlist.
        public int Index { get; set; }

        // An MRL with a URL scheme, such as http://, udp:// or rtsp://, is a stream. A local path
        // is a file.
        public bool IsStream {
            get { return Regex.IsMatch(MRL, @"^[A-Za-z][A-Za-z0-9+.\-]*://"); }
        }

        public string ThumbnailFileName {
            get { return MainWindow.LocalApplicationDataFolder + thumbnailName; }
        }

        public ImageSource Thumbnail {
            get {
                string fileName = ThumbnailFileName;
                if(!File.Exists(fileName)) {
                    return null;
                }
                // OnLoad reads the file at once, so it is not kept open.
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(fileName);
                image.EndInit();
                return image;
            }
        }

        // Tells the lists that the thumbnail file has been written.
        public void RefreshThumbnail() {
            OnPropertyChanged("Thumbnail");
        }

        // Tenths of a second as hours, minutes, seconds and tenths: 36015 gives 01:00:01.5.
        public static string FormatDuration(int tenths) {
            tenths = Math.Max(0, tenths);
            return string.Format("{0:00}:{1:00}:{2:00}.{3}", tenths / 36000, tenths / 600 % 60, tenths / 10 % 60, tenths % 10);
        }

        public static string EmptyDuration() {
            return "--:--:--.-";
        }

        public PlaylistItem Clone() {
            PlaylistItem clone = (PlaylistItem)MemberwiseClone();
            // The copy starts with no listeners of its own.
            clone.PropertyChanged = null;
            return clone;
        }

        public void ToXML(XmlWriter writer, bool isExport) {
            writer.WriteStartElement("Item");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("MRL", MRL);
            writer.WriteAttributeString("Duration", XmlConvert.ToString(Duration));
            writer.WriteAttributeString("Volume", XmlConvert.ToString(Volume));
            if(!isExport) {
                writer.WriteAttributeString("Thumbnail", thumbnailName);
            }
            writer.WriteEndElement();
        }

        private void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
