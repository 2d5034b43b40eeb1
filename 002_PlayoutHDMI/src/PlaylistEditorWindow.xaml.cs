/*
 * Edits a Playlist in a modal window. The item list is bound straight to playlist.Items, so
 * adding, removing and moving items changes the playlist at once, even if the window is then
 * cancelled. The name, flags, switcher button and schedule are copied into the controls by the
 * constructor and written back only in ButtonOK_Click. EnableControls ties the item buttons to the
 * selection and ties the date and time pickers to the Start at box.
 */
#region Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class PlaylistEditorWindow
    /// <summary>
    /// Edits a playlist and its items.
    /// </summary>
    public partial class PlaylistEditorWindow : Window
    {
        #region Data members
        /// <summary>
        /// The caller's own playlist object, not a copy.
        /// </summary>
        Playlist _playlist;
        /// <summary>
        /// Maps a file path to the clip name already used for it; here it is only read, to name
        /// added files.
        /// </summary>
        Dictionary<string, string> _clipNameCache;
        #endregion Data members

        #region Constructor
        /// <summary>
        /// Shows the playlist. Its items are edited in place, the rest when OK is clicked.
        /// </summary>
        public PlaylistEditorWindow(Playlist playlist, Dictionary<string, string> clipNameCache)
        {
            InitializeComponent();
            _playlist = playlist;
            _clipNameCache = clipNameCache;

            TextBoxName.Text = playlist.Name;
            CheckBoxLoop.IsChecked = playlist.Loop;
            CheckBoxDeleteAfterStart.IsChecked = playlist._IsDeleteAfterStart;
            CheckBoxSkippedOnPrevNext.IsChecked = playlist._IsSkippedOnPrevNext;
            // The selected position is stored as the button number, so the order of the combo box
            // is the numbering.
            ComboBoxSwitcherButton.SelectedIndex = playlist.SwitcherButton;

            // An unscheduled playlist offers today at midnight once Start at is checked.
            CheckBoxSchedule.IsChecked = playlist.Schedule.HasValue;
            // The time picker gets the full DateTime, but OK reads back only its time of day.
            DateTime schedule = playlist.Schedule ?? DateTime.Today;
            DatePickerSchedule.SelectedDate = schedule.Date;
            TimePickerSchedule.Value = schedule;

            // Bound to the playlist's own collection, so the list follows AddItem, Move and
            // RemoveAt without a refresh.
            ListBoxItems.ItemsSource = playlist.Items;

            // Draw focus on first text field.
            TextBoxName.Focus();

            // Run once here, since no selection change or Start at click has set the controls yet.
            EnableControls();
        }
        #endregion Constructor

        #region Show
        /// <summary>
        /// Edits the playlist; true when accepted.
        /// </summary>
        public static bool Show(Window Owner, Playlist playlist, Dictionary<string, string> clipNameCache)
        {
            PlaylistEditorWindow win = new PlaylistEditorWindow(playlist, clipNameCache);
            win.Owner = Owner;
            return win.ShowDialog() == true;
        }
        #endregion Show

        #region Event Handling
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // A playlist needs a name, and a scheduled one a date and a time.
            string name = TextBoxName.Text.Trim();
            // Returning without setting DialogResult leaves the window open, with focus on the
            // field to fill.
            if (name.Length == 0)
            {
                TextBoxName.Focus();
                return;
            }
            bool isScheduled = CheckBoxSchedule.IsChecked == true;
            if (isScheduled && DatePickerSchedule.SelectedDate == null)
            {
                DatePickerSchedule.Focus();
                return;
            }
            if (isScheduled && TimePickerSchedule.Value == null)
            {
                TimePickerSchedule.Focus();
                return;
            }

            _playlist.Name = name;
            _playlist.Loop = CheckBoxLoop.IsChecked == true;
            _playlist._IsDeleteAfterStart = CheckBoxDeleteAfterStart.IsChecked == true;
            _playlist._IsSkippedOnPrevNext = CheckBoxSkippedOnPrevNext.IsChecked == true;
            _playlist.SwitcherButton = ComboBoxSwitcherButton.SelectedIndex;
            if (isScheduled)
            {
                // The schedule is kept to the whole second.
                DateTime time = TimePickerSchedule.Value.Value;
                // For example, a chosen day and a time of 14:30:15.7 give that day at 14:30:15,
                // which CheckSchedule then matches during that second.
                _playlist.Schedule = DatePickerSchedule.SelectedDate.Value.Date + new TimeSpan(time.Hour, time.Minute, time.Second);
            }
            else
            {
                _playlist.Schedule = null;
            }

            // Setting DialogResult closes the window and makes Show return true.
            DialogResult = true;
        }

        private void ButtonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog addFileDialog = new OpenFileDialog();
            addFileDialog.CheckFileExists = true;
            addFileDialog.Multiselect = true;
            // With extensions .mp4 and .mov the pattern part is *.mp4;*.mov, so each extension is
            // expected to carry its dot.
            addFileDialog.Filter = PlayoutHDMI.Properties.Resources.String_Videofiles + "|*" + string.Join(";*", VideoFiles.Extensions);
            if (addFileDialog.ShowDialog() == true)
            {
                // Each added item starts with duration 0, meaning not known yet, and with the
                // default volume of 100.
                foreach (string path in addFileDialog.FileNames)
                {
                    // Named as MainWindow names added files: from the cache, else by file name.
                    _playlist.AddItem(new PlaylistItem(_clipNameCache.ContainsKey(path) ? _clipNameCache[path] : Path.GetFileNameWithoutExtension(path), path, 0));
                }
            }
        }

        private void ButtonAddURL_Click(object sender, RoutedEventArgs e)
        {
            // A null item adds nothing.
            PlaylistItem item = AddURL.Show(this);
            if (item != null)
            {
                _playlist.AddItem(item);
            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only while an item is selected, and Index is kept current by
            // Arrange.
            _playlist.RemoveItem(((PlaylistItem)ListBoxItems.SelectedItem).Index);
        }

        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedItem(_playlist.MoveItemUp);
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedItem(_playlist.MoveItemDown);
        }

        private void MoveSelectedItem(Action<int> move)
        {
            PlaylistItem item = (PlaylistItem)ListBoxItems.SelectedItem;
            // With 3 items, Down on index 2 calls MoveItemUp(3), which is out of range, so nothing
            // moves. The same item is selected again afterwards, so Up or Down can be pressed
            // again on it.
            move(item.Index);
            ListBoxItems.SelectedItem = item;
        }

        private void ListBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableControls();
        }

        private void CheckBoxSchedule_Click(object sender, RoutedEventArgs e)
        {
            EnableControls();
        }

        private void EnableControls()
        {
            // The item buttons and fields work on the selected item.
            bool isItemSelected = ListBoxItems.SelectedItem != null;
            ButtonRemove.IsEnabled = isItemSelected;
            ButtonUp.IsEnabled = isItemSelected;
            ButtonDown.IsEnabled = isItemSelected;
            TextBoxItemName.IsEnabled = isItemSelected;
            DockPanelItemVolume.IsEnabled = isItemSelected;

            bool isScheduled = CheckBoxSchedule.IsChecked == true;
            DatePickerSchedule.IsEnabled = isScheduled;
            // The pickers keep their values while disabled, and OK reads them only when Start at
            // is checked.
            TimePickerSchedule.IsEnabled = isScheduled;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image cancels and Show returns false, but item edits already made stay
            // in the playlist.
            DialogResult = false;
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion Event Handling
    }
    #endregion Class PlaylistEditorWindow
}
