using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace PlayoutHDMI {
    public class Playlist : ICloneable {
        // Loads this playlist when the switcher panel runs action SwitcherButton + 5.
        public int SwitcherButton;
        public bool _IsDeleteAfterStart;
        public bool _IsSkippedOnPrevNext;

        public Playlist() {
            Name = string.Empty;
            Items = new ObservableCollection<PlaylistItem>();
            CurrentClipIndex = -1;
        }

        // Reads a <Playlist> element as ToXML writes it.
        public Playlist(XmlNode node) : this() {
            XmlElement element = (XmlElement)node;
            Name = element.GetAttribute("Name");
            Loop = XmlConvert.ToBoolean(element.GetAttribute("Loop"));
            SwitcherButton = XmlConvert.ToInt32(element.GetAttribute("SwitcherButton"));
            _IsDeleteAfterStart = XmlConvert.ToBoolean(element.GetAttribute("DeleteAfterStart"));
            _IsSkippedOnPrevNext = XmlConvert.ToBoolean(element.GetAttribute("SkippedOnPrevNext"));
            if(element.HasAttribute("Schedule")) {
                Schedule = XmlConvert.ToDateTime(element.GetAttribute("Schedule"), XmlDateTimeSerializationMode.Unspecified);
            }
            foreach(XmlElement itemElement in element.SelectNodes("Item")) {
                AddItem(new PlaylistItem(itemElement));
            }
        }

        public string Name { get; set; }

        public ObservableCollection<PlaylistItem> Items { get; private set; }

        public bool Loop { get; set; }

        // The date and time the playlist starts by itself; null when it is not scheduled.
        public DateTime? Schedule { get; set; }

        // -1 when no clip is current.
        public int CurrentClipIndex { get; set; }

        // Position in the current clip, in tenths of a second.
        public int CurrentClipPosition { get; set; }

        // Sum of the items' durations, in tenths of a second.
        public int Duration {
            get { return Items.Sum(item => item.Duration); }
        }

        // The durations of the clips before the current one plus the position in it.
        public int PlaylistPosition {
            get { return Items.Take(CurrentClipIndex).Sum(item => item.Duration) + CurrentClipPosition; }
        }

        // True only at the second the playlist is scheduled to start.
        public bool CheckSchedule(DateTime time) {
            return Schedule.HasValue && Schedule.Value.Ticks / TimeSpan.TicksPerSecond == time.Ticks / TimeSpan.TicksPerSecond;
        }

        // Items can be cued while the output is on.
        public void CanCue(bool isOutputActive) {
            foreach(PlaylistItem item in Items) {
                item.IsCueEnabled = isOutputActive;
            }
        }

        public void AddItem(PlaylistItem item) {
            item.Index = Items.Count;
            Items.Add(item);
        }

        public void MoveItemUp(int index) {
            if(index <= 0 || index >= Items.Count) {
                return;
            }
            Items.Move(index, index - 1);
            // The current clip index follows the clip it points at.
            if(CurrentClipIndex == index) {
                CurrentClipIndex = index - 1;
            } else if(CurrentClipIndex == index - 1) {
                CurrentClipIndex = index;
            }
            Arrange();
        }

        public void MoveItemDown(int index) {
            // Moving an item down is moving the one below it up.
            if(index >= 0) {
                MoveItemUp(index + 1);
            }
        }

        public void RemoveItem(int index) {
            if(index < 0 || index >= Items.Count) {
                return;
            }
            Items.RemoveAt(index);
            // Removing the current clip leaves no clip current.
            if(CurrentClipIndex == index) {
                CurrentClipIndex = -1;
            } else if(CurrentClipIndex > index) {
                CurrentClipIndex--;
            }
            Arrange();
        }

        // Numbers the items again after a change. Duration and PlaylistPosition are summed from
        // the items each time they are read, so they follow a changed clip duration.
        public void Arrange() {
            for(int i = 0; i < Items.Count; i++) {
                Items[i].Index = i;
            }
        }

        // A deep copy: editing or playing the clone never changes this playlist.
        public object Clone() {
            Playlist clone = (Playlist)MemberwiseClone();
            clone.Items = new ObservableCollection<PlaylistItem>(Items.Select(item => item.Clone()));
            return clone;
        }

        // An export leaves out what only this machine has: the thumbnail file names.
        public void ToXML(XmlWriter writer, bool isExport) {
            writer.WriteStartElement("Playlist");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Loop", XmlConvert.ToString(Loop));
            writer.WriteAttributeString("SwitcherButton", XmlConvert.ToString(SwitcherButton));
            writer.WriteAttributeString("DeleteAfterStart", XmlConvert.ToString(_IsDeleteAfterStart));
            writer.WriteAttributeString("SkippedOnPrevNext", XmlConvert.ToString(_IsSkippedOnPrevNext));
            if(Schedule.HasValue) {
                writer.WriteAttributeString("Schedule", XmlConvert.ToString(Schedule.Value, XmlDateTimeSerializationMode.Unspecified));
            }
            foreach(PlaylistItem item in Items) {
                item.ToXML(writer, isExport);
            }
            writer.WriteEndElement();
        }
    }
}
