/*
 * Shows the program's settings in a dialog and writes them back when OK is pressed. The
 * constructor fills each control from Properties.Settings.Default, listing the connected secondary
 * displays and adding one action box per switcher panel button. ButtonOK_Click checks the panel
 * address, copies every control back, saves and closes with a true result. Closing through the
 * image saves nothing, and ShowModalDialog then returns false.
 */
#region Directives
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class SettingsWindow
    /// <summary>
    /// Edits the settings that the program reads and nothing else sets.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region Data members
        // The switcher panel actions in the order of their numbers, as Remote_ButtonPressed reads
        // them: 6 and up load the playlist whose SwitcherButton is the action minus 5.
        static readonly string[] ButtonActionNames = { "Nothing", "Play / Pause", "Previous clip", "Next clip", "Previous playlist", "Next playlist",
                                                       "Playlist button 1", "Playlist button 2", "Playlist button 3", "Playlist button 4", "Playlist button 5" };
        /// <summary>
        /// Five boxes, one per panel button, built by the constructor and added to
        /// StackPanelButtonActions. This length decides how many entries of SwitcherButtonActions
        /// are read and written back.
        /// </summary>
        ComboBox[] _buttonActions = new ComboBox[5];
        #endregion Data members

        #region Constructor
        /// <summary>
        /// Shows the current settings.
        /// </summary>
        public SettingsWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Properties.Settings settings = Properties.Settings.Default;

            // Mode numbers are the combo box's item indexes, so the items must stay in the order
            // 1080p25 to 720p60 that Settings lists.
            ComboBoxOutputMode.SelectedIndex = settings.OutputMode;

            // An empty device name picks the first suitable display when the output is switched
            // on. A saved display that is not connected now stays in the list.
            ComboBoxOutputAdapter.Items.Add(new ComboBoxItem { Content = "First suitable display", Tag = "" });
            foreach (var device in new HDMIOutput.DisplayConfiguration().SecondaryDevices)
            {
                ComboBoxOutputAdapter.Items.Add(new ComboBoxItem { Content = device.DeviceName + " - " + device.MonitorDescription, Tag = device.DeviceName });
            }
            // FirstOrDefault gives null when no item's Tag equals the saved name. An empty saved
            // name matches the first item.
            ComboBoxOutputAdapter.SelectedItem = ComboBoxOutputAdapter.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Tag == settings.OutputAdapter);
            if (ComboBoxOutputAdapter.SelectedItem == null)
            {
                // Add returns the new item's index, which selects it, so OK writes the same saved
                // name back unless another display is picked.
                ComboBoxOutputAdapter.SelectedIndex = ComboBoxOutputAdapter.Items.Add(new ComboBoxItem { Content = settings.OutputAdapter, Tag = settings.OutputAdapter });
            }

            CheckBoxAutoOutput.IsChecked = settings.AutoOutput;
            CheckBoxNoRestoreDisplays.IsChecked = settings.NoRestoreDisplays;
            CheckBoxDeinterlace.IsChecked = settings.Deinterlace;
            TextBoxSwitcherIPAddress.Text = settings.SwitcherIPAddress;

            // One action per panel button, in the order of the comma separated setting.
            string[] actions = settings.SwitcherButtonActions.Split(',');
            for (int i = 0; i < _buttonActions.Length; i++)
            {
                // Each saved number is an index into ButtonActionNames. The default 1,2,3,4,5
                // gives Play / Pause, Previous clip, Next clip, Previous playlist and Next
                // playlist.
                _buttonActions[i] = new ComboBox { ItemsSource = ButtonActionNames, SelectedIndex = int.Parse(actions[i]), Margin = new Thickness(0, 4, 0, 0) };
                StackPanelButtonActions.Children.Add(_buttonActions[i]);
            }

            CheckBoxAutoImportPlaylists.IsChecked = settings.AutoImportPlaylists;
            TextBoxAutoImportFolder.Text = settings.AutoImportFolder;
            // Any saved value other than Русский, the empty one included, selects the first item,
            // and OK then stores that item's text.
            ComboBoxLanguage.SelectedIndex = (settings.Language == "Русский") ? 1 : 0;
        }
        #endregion Constructor

        #region ShowModalDialog
        /// <summary>
        /// True when the settings were accepted and saved.
        /// </summary>
        public bool ShowModalDialog()
        {
            // ShowDialog returns a nullable bool. Only the true set by ButtonOK_Click counts as
            // accepted.
            return ShowDialog() == true;
        }
        #endregion ShowModalDialog

        #region Event Handling
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // The panel address is empty (no panel) or an IP address.
            string address = TextBoxSwitcherIPAddress.Text.Trim();
            IPAddress parsedAddress;
            // An address that does not parse keeps the dialog open with the text box focused, and
            // nothing is saved.
            if (address.Length > 0 && !IPAddress.TryParse(address, out parsedAddress))
            {
                TextBoxSwitcherIPAddress.Focus();
                return;
            }

            Properties.Settings settings = Properties.Settings.Default;
            settings.OutputMode = ComboBoxOutputMode.SelectedIndex;
            settings.OutputAdapter = (string)((ComboBoxItem)ComboBoxOutputAdapter.SelectedItem).Tag;
            settings.AutoOutput = CheckBoxAutoOutput.IsChecked == true;
            settings.NoRestoreDisplays = CheckBoxNoRestoreDisplays.IsChecked == true;
            settings.Deinterlace = CheckBoxDeinterlace.IsChecked == true;
            settings.SwitcherIPAddress = address;
            // Stored as the selected indexes. For example, 1,0,3,4,6 means the second button does
            // nothing and the fifth loads Playlist button 1.
            settings.SwitcherButtonActions = string.Join(",", _buttonActions.Select(comboBox => comboBox.SelectedIndex));
            settings.AutoImportPlaylists = CheckBoxAutoImportPlaylists.IsChecked == true;
            settings.AutoImportFolder = TextBoxAutoImportFolder.Text.Trim();
            settings.Language = (string)((ComboBoxItem)ComboBoxLanguage.SelectedItem).Content;
            // Save writes the user settings out. Without it, the new values last only until the
            // program ends.
            settings.Save();

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void ButtonAutoImportFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = TextBoxAutoImportFolder.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    TextBoxAutoImportFolder.Text = dialog.SelectedPath;
                }
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the dialog, and since nothing was written to the settings, the edits are
            // dropped.
            DialogResult = false;
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion Event Handling
    }
    #endregion Class SettingsWindow
}
