/*
 * Plays playlists of video files and network streams through a libVLC-based player onto a render
 * window placed over an HDMI display. Stored playlists live in an XML file. Loading one clones it
 * into the active playlist, which Cue, the Playback_ methods and the player event handlers walk
 * clip by clip through shared is* flags that UpdateStatus turns into UI state. A 100 ms timer
 * drives the clock, auto-import, schedules and switcher press timeouts. A background UDP thread
 * serves a hardware switcher, and a local TCP listener feeds the audio meters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Declarations;
using Declarations.Media;
using Declarations.Players;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using Implementation;
using System.Windows.Threading;
using System.Xml;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Threading;

namespace PlayoutHDMI {
    public partial class MainWindow : Window {
        /// <summary>
        /// Owns display switching: Output_On turns the chosen adapter on with a resolution and
        /// refresh rate, and Output_Off turns it off again unless the NoRestoreDisplays setting is
        /// set.
        /// </summary>
        private HDMIOutput HDMI = new HDMIOutput();
        /// <summary>
        /// Level from which the meter draws the top of its bar red; with 0.9, a level of 0.95 shows
        /// red between the 0.9 and 0.95 marks.
        /// </summary>
        private const double audioLevelRedMark = 0.9;

        /// <summary>
        /// One dot per second around the clock face; Timer_Elapsed shows marks 0 through the
        /// current second and hides the rest, so the ring fills up over each minute.
        /// </summary>
        private Ellipse[] SecondTickMarks = new Ellipse[60];
        /// <summary>
        /// Last whole second handled by Timer_Elapsed; it starts at DateTime.MinValue, so the first
        /// tick always counts as a new second.
        /// </summary>
        DateTime oldTimeNow = new DateTime();

        /// <summary>
        /// Window the player draws into; it exists only while output is on and takes the HDMI
        /// display's rectangle.
        /// </summary>
        private RenderForm renderForm;
        private IMediaPlayerFactory mediaPlayerFactory;
        /// <summary>
        /// Null while output is off: Output_On creates it and Output_Off disposes it, so code that
        /// can run after output goes off checks it for null first.
        /// </summary>
        private IVideoPlayer videoPlayer;
        /// <summary>
        /// Media opened for the current clip: this one for files, mediaStream for streams;
        /// Playback_Stop disposes whichever is set.
        /// </summary>
        private IMediaFromFile mediaFromFile;
        private IMedia mediaStream;
        /// <summary>
        /// Clip currently opened in the player, an item of activePlaylist; null when nothing is
        /// cued.
        /// </summary>
        private PlaylistItem activeClip;
        /// <summary>
        /// Created per stream clip in Cue; streams take their position from wall-clock time since
        /// activeClipStartTime instead of the player's time.
        /// </summary>
        private DispatcherTimer activeStreamPlaybackTimer;
        private DateTime activeClipStartTime;
        /// <summary>
        /// Stored playlists bound to ListBoxPlaylists; every add, replace or remove here is
        /// followed by Save, which writes the whole collection.
        /// </summary>
        private ObservableCollection<Playlist> Playlists = new ObservableCollection<Playlist>();
        /// <summary>
        /// Clone of the loaded stored playlist; files added, reordered or removed change only this
        /// copy and are not written by Save.
        /// </summary>
        private Playlist activePlaylist;
        /// <summary>
        /// Position of the loaded playlist in Playlists, used by PlaylistLoadNext and
        /// PlaylistLoadPrev; -1 means before the first, so a next-playlist command starts at index
        /// 0.
        /// </summary>
        private int activePlaylistIndex = -1;
        /// <summary>
        /// Switcher button number of the loaded playlist; RemoteButtonsInterface_UpdateLEDs lights
        /// the activator button that maps to it.
        /// </summary>
        private int activePlaylistSwitcherButton;

        private TcpListener tcpListenerAudioBargraph;
        /// <summary>
        /// Maps a file path to the name last given to it in a playlist, so a file added again gets
        /// that name instead of its bare file name.
        /// </summary>
        private Dictionary<string, string> clipNameCache = new Dictionary<string, string>();
        private bool isOutputActive = false;
        /// <summary>
        /// Playback state shared by the UI and the player event handlers: the handlers set
        /// isPlaying, isPaused and isEnded, Cue sets isCueing and clears isError, and UpdateStatus
        /// reads them all.
        /// </summary>
        private bool isPlaying = false;
        private bool isPaused = false;
        private bool isEnded = false;
        private bool isCueing = false;
        private bool isError = false;
        private bool isSingleClipMode = false;
        /// <summary>
        /// Starting at 1.0 makes the first UpdateAudioLevelMeter call with silence differ enough to
        /// redraw both bars.
        /// </summary>
        private double currentAudioLevelLeft = 1.0;
        private double currentAudioLevelRight = 1.0;

        private BitmapImage imageOnAir;
        private BitmapImage imageOffAir;
        /// <summary>
        /// Button and status artwork loaded once from pack resources and swapped by
        /// UpdatePlayerControls and the flash timers.
        /// </summary>
        private BitmapImage imageBlack;
        private BitmapImage imagePlayInactive;
        private BitmapImage imagePlayActive;
        private BitmapImage imagePauseActive;
        private BitmapImage imagePrevInactive;
        private BitmapImage imagePrevActive;
        private BitmapImage imageNextInactive;
        private BitmapImage imageNextActive;
        private BitmapImage imageStopInactive;
        private BitmapImage imageStopActive;
        DispatcherTimer dispatcherTimerImagePrev;
        DispatcherTimer dispatcherTimerImageNext;
        private System.Windows.Media.Brush brushButtonOff;
        private System.Windows.Media.Brush brushButtonOn;

        private bool isAutoImportPlaylists;
        private string autoImportFolder;
        
        public MainWindow() {
            InitializeComponent();

            if(!Directory.Exists(MainWindow.LocalApplicationDataFolder)) {
                Directory.CreateDirectory(MainWindow.LocalApplicationDataFolder);
            }

            if(Properties.Settings.Default.UpgradeRequired) {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            imageOnAir = new BitmapImage(new Uri("pack://application:,,,/Images/on_air.png"));
            imageOffAir = new BitmapImage(new Uri("pack://application:,,,/Images/off_air.png"));
            imageBlack = new BitmapImage(new Uri("pack://application:,,,/Images/black.png"));
            imagePlayInactive = new BitmapImage(new Uri("pack://application:,,,/Images/1386343840_player_play.png"));
            imagePlayActive = new BitmapImage(new Uri("pack://application:,,,/Images/1386343840_player_play_play.png"));
            imagePauseActive = new BitmapImage(new Uri("pack://application:,,,/Images/1386343840_player_play_pause.png"));
            imagePrevInactive = new BitmapImage(new Uri("pack://application:,,,/Images/1389195549_video_previous.png"));
            imagePrevActive = new BitmapImage(new Uri("pack://application:,,,/Images/1389195549_video_previous_active.png"));
            imageNextInactive = new BitmapImage(new Uri("pack://application:,,,/Images/1389195551_video_next.png"));
            imageNextActive = new BitmapImage(new Uri("pack://application:,,,/Images/1389195551_video_next_active.png"));
            imageStopInactive = new BitmapImage(new Uri("pack://application:,,,/Images/1389195603_video_stop.png"));
            imageStopActive = new BitmapImage(new Uri("pack://application:,,,/Images/1389195603_video_stop_active.png"));

            // Dark gray for idle buttons; brushButtonOn marks a button that is active or flashing.
            brushButtonOff = ((System.Windows.Media.SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#FF595959")));
            brushButtonOn = System.Windows.Media.Brushes.Gray;

            dispatcherTimerImagePrev = new DispatcherTimer();
            dispatcherTimerImagePrev.Tick += dispatcherTimerImagePrev_Tick;
            // TimeSpan(long) counts 100-nanosecond ticks, so 4,000,000 ticks is a 0.4 second
            // highlight after Prev or Next is clicked.
            dispatcherTimerImagePrev.Interval = new TimeSpan(4 * 1000 * 1000);
            dispatcherTimerImageNext = new DispatcherTimer();
            dispatcherTimerImageNext.Tick += dispatcherTimerImageNext_Tick;
            dispatcherTimerImageNext.Interval = new TimeSpan(4 * 1000 * 1000);

            // Set window position and size.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // A stored size of zero means no bounds were saved yet, so the window keeps its XAML
            // placement.
            if(Properties.Settings.Default.MainWindowWidth > 0 && Properties.Settings.Default.MainWindowHeight > 0) {
                this.Left = Properties.Settings.Default.MainWindowLeft;
                this.Top = Properties.Settings.Default.MainWindowTop;
                this.Width = Properties.Settings.Default.MainWindowWidth;
                this.Height = Properties.Settings.Default.MainWindowHeight;
                if(Properties.Settings.Default.MainWindowMaximized) {
                    this.WindowState = WindowState.Maximized;
                    // With a null cursor while maximized, the move panel stops offering the move
                    // cursor; WindowTitle_Restore puts SizeAll back when restoring.
                    this.SizeMovePanel.Cursor = null;
                }
            }

            // Single-clip mode comes from the settings and is written back when the window closes.
            isSingleClipMode = Properties.Settings.Default.SingleClipMode;
            CheckBoxPlaylistSingle.IsChecked = isSingleClipMode;

            ListBoxPlaylists.ItemsSource = Playlists;
            ListBoxCurrentPlaylist.ItemsSource = null;
            activePlaylist = null;
            // No playlist is loaded at start, so the loop box stays disabled and indeterminate
            // until PlaylistLoad sets it.
            CheckBoxPlaylistLoop.IsEnabled = false;
            CheckBoxPlaylistLoop.IsChecked = null;
            // These paint the empty state; UpdateStatus also pushes LED state, which returns early
            // here because the switcher thread isn't started yet.
            UpdateStatus();
            UpdatePlaylistInfo();
            UpdateCurrentClipInfo();

            // Draw the clock's hour and second marks.
            double clockRadiusHours = CanvasClock.Width / 2.0;
            double clockCenterHours = CanvasClock.Height / 2.0;
            // Twelve 6-pixel dots on the rim, at x times 30 degrees clockwise from the top; sine
            // gives the horizontal and minus cosine the vertical offset. The minus 3 centres each
            // dot: for x = 3 on a 200-pixel canvas the left edge is 100 + 100 - 3 = 197.
            for(int x = 0; x < 12; x++) {
                Ellipse el = new Ellipse();
                el.Stroke = Brushes.LightSteelBlue;
                el.Fill = Brushes.LightSteelBlue;
                el.Width = 6;
                el.Height = 6;
                Canvas.SetLeft(el, clockRadiusHours + Math.Sin(x * (Math.PI * 2) / 12) * clockRadiusHours - 3);
                Canvas.SetTop(el, clockCenterHours - Math.Cos(x * (Math.PI * 2) / 12) * clockCenterHours - 3);
                CanvasClock.Children.Add(el);
            }
            // Second marks sit 6 pixels inside the hour dots and start hidden; the minus 2 centres
            // each 4-pixel dot on its point.
            for(int x = 0; x < 60; x++) {
                SecondTickMarks[x] = new Ellipse();
                SecondTickMarks[x].Stroke = Brushes.Green;
                SecondTickMarks[x].Fill = Brushes.LightGreen;
                SecondTickMarks[x].Width = 4;
                SecondTickMarks[x].Height = 4;
                SecondTickMarks[x].Visibility = Visibility.Hidden;
                Canvas.SetLeft(SecondTickMarks[x], clockRadiusHours + Math.Sin(x * (Math.PI * 2) / 60) * (clockRadiusHours - 6) - 2);
                Canvas.SetTop(SecondTickMarks[x], clockCenterHours - Math.Cos(x * (Math.PI * 2) / 60) * (clockCenterHours - 6) - 2);
                CanvasClock.Children.Add(SecondTickMarks[x]);
            }
            // Playlists load before the player factory and listeners exist; Load only fills the
            // list and the name cache.
            Load();

            string[] vlcOptions;
            if(Properties.Settings.Default.Deinterlace)
                vlcOptions = new string[] { "--ignore-config", "--no-osd", "--high-priority", "--audio-filter=audiobargraph_a", "--audiobargraph_a-address=127.0.0.1", "--audiobargraph_a-port=31908", "--video-filter=deinterlace", "--deinterlace-mode=bob" };
            else
                vlcOptions = new string[] { "--ignore-config", "--no-osd", "--high-priority", "--audio-filter=audiobargraph_a", "--audiobargraph_a-address=127.0.0.1", "--audiobargraph_a-port=31908" };

            // One factory serves the whole run; Output_On creates players from it and Cue creates
            // media from it.
            mediaPlayerFactory = new MediaPlayerFactory(vlcOptions, false, false);
            // If the port can't be bound the exception is swallowed and the meters stay at their
            // reset level.
            try {
                // Start listening for audiolevel events.
                IPAddress localAddr = IPAddress.Parse("127.0.0.1");
                tcpListenerAudioBargraph = new TcpListener(localAddr, 31908);
                tcpListenerAudioBargraph.Start();
                tcpListenerAudioBargraph.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), null);
            } catch {
            }

            // Cached copies of the import settings, read every second by Timer_Elapsed and
            // refreshed by ChangeSettings.
            isAutoImportPlaylists = Properties.Settings.Default.AutoImportPlaylists;
            autoImportFolder = Properties.Settings.Default.AutoImportFolder;

            // One 100 ms timer at render priority drives the clock, imports, schedules and
            // switcher press countdowns.
            DispatcherTimer cycleTimer = new DispatcherTimer(DispatcherPriority.Render);
            cycleTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            cycleTimer.Tick += new EventHandler(Timer_Elapsed);
            cycleTimer.Start();

            // Started last, once playlists and flags exist, because switcher presses act on them.
            RemoteButtonsInterface_Start();
        }
        
        /// <summary>
        /// Runs after the window is first shown. On first start the settings dialog opens and
        /// output comes on only if it is confirmed; later starts switch output on when AutoOutput
        /// is set. An empty playlist list opens a hint popup that closes on the next click outside
        /// it.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e) {
            if(Properties.Settings.Default.FirstStart) {
                Properties.Settings.Default.FirstStart = false;
                Properties.Settings.Default.Save();
                if(ChangeSettings()) {
                    Output_On();
                }
            } else if(Properties.Settings.Default.AutoOutput) {
                Output_On();
            }

            // The hint appears only when Load found no playlists.
            if(Playlists.Count == 0) {
                myPopupText.Text = PlayoutHDMI.Properties.Resources.String_Addaplaylist;
                PopupAddPlaylist.IsOpen = true;
                PopupAddPlaylist.StaysOpen = false;
            }
        }

        /// <summary>
        /// Per-user data folder ending in a backslash, so file names can be appended directly; it
        /// holds Playlists.xml and the clip thumbnails.
        /// </summary>
        public static string LocalApplicationDataFolder {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\PlayoutHDMI\\";
            }
        }

        private string PlaylistDatabaseFileName {
            get {
                return MainWindow.LocalApplicationDataFolder + "Playlists.xml";
            }
        }

        /// <summary>
        /// Reads every Playlist element under the Playlists root into the list and the name cache.
        /// Playlists parsed before a failure stay in the list. A missing file also lands in the
        /// catch, where the copy fails quietly, so a first start simply has no playlists.
        /// </summary>
        private void Load() {
            // Load playlists
            try {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver the document does not fetch external DTDs or entities named in
                // the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(this.PlaylistDatabaseFileName);
                foreach(XmlNode playlistNode in xmlDocument.SelectSingleNode("Playlists").SelectNodes("Playlist")) {
                    Playlist playlist = new Playlist(playlistNode);
                    Playlists.Add(playlist);
                    UpdateClipNameCache(playlist);
                }
            } catch {
                // A file that can't be loaded is kept as Playlists.xml.bak, so the next save
                // doesn't overwrite the only copy.
                try {
                    File.Copy(this.PlaylistDatabaseFileName, this.PlaylistDatabaseFileName + ".bak", true);
                } catch {
                }
            }
        }

        /// <summary>
        /// Rewrites Playlists.xml from scratch with every stored playlist; ToXML gets false here
        /// and true for a single exported file. Write errors are swallowed, so a failed save shows
        /// no message.
        /// </summary>
        private void Save() {
            // Save playlists
            try {
                XmlTextWriter writer = new XmlTextWriter(this.PlaylistDatabaseFileName, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 2;
                writer.WriteStartDocument();
                writer.WriteStartElement("Playlists");
                foreach(Playlist playlist in Playlists) {
                    playlist.ToXML(writer, false);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            } catch {
            }
        }

        /// <summary>
        /// Stream items are skipped, so only file paths get cached names; a path seen again takes
        /// the latest name.
        /// </summary>
        private void UpdateClipNameCache(Playlist playlist) {
            foreach(PlaylistItem clip in playlist.Items) {
                if(!clip.IsStream) {
                    clipNameCache[clip.MRL] = clip.Name;
                }
            }
        }

        /// <summary>
        /// Called every 100 ms. Work tied to the wall clock runs once per whole second, when the
        /// truncated time differs from oldTimeNow; the switcher press countdown runs on every call.
        /// </summary>
        public void Timer_Elapsed(object sender, EventArgs e) {
            DateTime timeNow = DateTime.Now;
            // Truncating to whole seconds lets the comparison with oldTimeNow detect a new second,
            // and schedules are checked at that resolution.
            DateTime sec = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, timeNow.Hour, timeNow.Minute, timeNow.Second);

            if(oldTimeNow != sec) {
                oldTimeNow = sec;

                this.TextBlockCurrentTimeHr.Text = sec.ToString("HH");
                this.TextBlockCurrentTimeMin.Text = sec.ToString("mm");
                this.TextBlockCurrentTimeSec.Text = sec.ToString("ss");

                for(int i = 0; i < 60; i++) {
                    // Second + 1 > i shows marks 0 through Second: at second 0 one mark is
                    // visible, at second 59 all sixty.
                    SecondTickMarks[i].Visibility = (sec.Second + 1) > i ? Visibility.Visible : Visibility.Hidden;
                }

                // Each second every .playlist file in the folder is imported, saved and deleted; a
                // file that fails to load stays in place and is tried again every second. A
                // missing folder lands in the outer catch.
                if(isAutoImportPlaylists) {
                    try {
                        DirectoryInfo directoryInfo = new DirectoryInfo(autoImportFolder);
                        FileInfo[] fileInfo = directoryInfo.GetFiles("*.playlist");
                        foreach(FileInfo fi in fileInfo) {
                            try {
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.XmlResolver = null;
                                xmlDocument.Load(fi.FullName);
                                Playlist playlist = new Playlist(xmlDocument.SelectSingleNode("Playlist"));
                                Playlists.Add(playlist);
                                Save();
                                UpdateClipNameCache(playlist);
                                // The file is deleted only after the playlist was added and saved.
                                File.Delete(fi.FullName);
                            } catch {
                            }
                        }
                    } catch {
                    }
                }

                // Only the first playlist whose schedule fires in this second is loaded and
                // force-played. Leaving the loop right after Remove also keeps foreach from
                // advancing over the changed collection.
                foreach(Playlist playlist in Playlists) {
                    if(playlist.CheckSchedule(sec)) {
                        PlaylistLoad(playlist, true);
                        // A run-once playlist is removed from the stored list after it starts; the
                        // loaded clone keeps playing, and the index reset makes next/previous
                        // playlist start from the ends.
                        if(playlist._IsDeleteAfterStart) {
                            Playlists.Remove(playlist);
                            Save();
                            activePlaylistIndex = -1;
                        } else {
                            break;
                        }
                        break;
                    }
                }
            }

            bool updateLEDs = false;
            // Each press sets a counter to 5, so at 100 ms per call the pressed LED stays lit
            // about half a second; LEDs are recomputed only when a counter reaches zero.
            for(int sa = 0; sa < numSwitcherButtons; sa++) {
                if(_switcherButtonPressed[sa] > 0) {
                    _switcherButtonPressed[sa] -= 1;
                    if(_switcherButtonPressed[sa] == 0) {
                        updateLEDs = true;
                    }
                }
            }
            if(updateLEDs) {
                RemoteButtonsInterface_UpdateLEDs();
            }
        }

        #region Window Interface

        /// <summary>
        /// Asks before closing; declining sets Cancel and nothing is saved. On confirmation it
        /// stores window bounds and single-clip mode and deletes thumbnail images that no stored
        /// clip refers to.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            if(AskCloseWindow.Show(this)) {
                // While maximized, RestoreBounds gives the normal-state rectangle, so the next
                // start opens at that size and then maximizes.
                if(WindowState == WindowState.Maximized) {
                    Properties.Settings.Default.MainWindowLeft = this.RestoreBounds.Left;
                    Properties.Settings.Default.MainWindowTop = this.RestoreBounds.Top;
                    Properties.Settings.Default.MainWindowWidth = this.RestoreBounds.Width;
                    Properties.Settings.Default.MainWindowHeight = this.RestoreBounds.Height;
                    Properties.Settings.Default.MainWindowMaximized = true;
                } else {
                    Properties.Settings.Default.MainWindowLeft = this.Left;
                    Properties.Settings.Default.MainWindowTop = this.Top;
                    Properties.Settings.Default.MainWindowWidth = this.Width;
                    Properties.Settings.Default.MainWindowHeight = this.Height;
                    Properties.Settings.Default.MainWindowMaximized = false;
                }
                Properties.Settings.Default.SingleClipMode = isSingleClipMode;
                Properties.Settings.Default.Save();

                // Remove all unused thumbnails.
                var thumbnailHashSet = new HashSet<string>();
                // Thumbnail names are collected from stored playlists only.
                foreach(Playlist playlist in Playlists) {
                    foreach(PlaylistItem clip in playlist.Items) {
                        thumbnailHashSet.Add(clip.ThumbnailFileName);
                    }
                }
                // A png in the data folder is kept only when its full path equals some clip's
                // ThumbnailFileName exactly; a file that can't be deleted is skipped.
                string[] fileArray = Directory.GetFiles(MainWindow.LocalApplicationDataFolder, "*.png");
                foreach(string file in fileArray) {
                    if(!string.IsNullOrEmpty(file) && !thumbnailHashSet.Contains(file)) {
                        try {
                            File.Delete(file);
                        } catch {
                        }
                    }
                }
            } else {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Stops and joins the switcher thread, then stops playback and releases the display.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            RemoteButtonsInterface_Stop();
            Output_Off();
        }

        #region Window Title

        private void WindowTitle_Close_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.Close();
        }

        private void WindowTitle_Minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        private void WindowTitle_Restore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(WindowState == WindowState.Maximized) {
                WindowState = WindowState.Normal;
                SizeMovePanel.Cursor = System.Windows.Input.Cursors.SizeAll;
            } else {
                // Don't cover the taskbar.
                this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                this.WindowState = WindowState.Maximized;
                SizeMovePanel.Cursor = null;
            }
        }

        /// <summary>
        /// DragMove lets the borderless window be moved by its title area; it has to run while the
        /// left button is down, which this handler guarantees.
        /// </summary>
        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.DragMove();
        }

        private void Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            System.Diagnostics.Process.Start("http://www.playoutvendor.example");
        }

        #endregion

        #region Settings Buttons

        private void ButtonSettings_Click(object sender, RoutedEventArgs e) {
            ChangeSettings();
        }

        /// <summary>
        /// Snapshots the settings that need follow-up, shows the dialog, and compares after it is
        /// confirmed. Returns whether it was confirmed, which Window_ContentRendered uses on first
        /// start.
        /// </summary>
        private bool ChangeSettings() {
            var oldOutputMode = Properties.Settings.Default.OutputMode;
            var oldOutputAdapter = Properties.Settings.Default.OutputAdapter;
            var oldSwitcherIPAddress = Properties.Settings.Default.SwitcherIPAddress;
            var oldSwitcherButtonActions = Properties.Settings.Default.SwitcherButtonActions;

            SettingsWindow settingsWindow = new SettingsWindow(this);
            if(settingsWindow.ShowModalDialog()) {
                // Output is cycled only if it was on and the mode or adapter changed; a changed
                // mode while output is off takes effect on the next Output_On.
                bool adapterChanged = isOutputActive  &&
                                     (oldOutputMode != Properties.Settings.Default.OutputMode ||
                                      oldOutputAdapter != Properties.Settings.Default.OutputAdapter);
                if(adapterChanged) {
                    Output_Off();
                    Output_On();
                }

                // The switcher thread reads its address and actions only at start, so a change to
                // either restarts it.
                if(oldSwitcherIPAddress != Properties.Settings.Default.SwitcherIPAddress ||
                   oldSwitcherButtonActions != Properties.Settings.Default.SwitcherButtonActions) {
                    RemoteButtonsInterface_Stop();
                    RemoteButtonsInterface_Start();
                }

                isAutoImportPlaylists = Properties.Settings.Default.AutoImportPlaylists;
                autoImportFolder = Properties.Settings.Default.AutoImportFolder;

                return true;
            }
            return false;
        }
        #endregion

        #endregion

        #region HDMI Status and Formats
        /// <summary>
        /// Picks one status text and colour: output off wins; while playing, paused beats ended
        /// beats playing; while not playing, error shows only with a playlist loaded, else ready,
        /// and idle without a playlist. Each call also refreshes controls, position readouts and
        /// switcher LEDs.
        /// </summary>
        private void UpdateStatus() {
            if(isOutputActive) {
                if(isPlaying) {
                    if(isPaused) {
                        TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusPaused;
                        TextStatus.Foreground = Brushes.Gold;
                    } else if(isEnded) {
                        TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusEnded;
                        TextStatus.Foreground = Brushes.Goldenrod;
                    } else {
                        TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusPlaying;
                        TextStatus.Foreground = Brushes.Lime;
                    }
                } else {
                    if(activePlaylist != null) {
                        if(isError) {
                            TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusError;
                            TextStatus.Foreground = Brushes.Red;
                        } else {
                            TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusReady;
                            TextStatus.Foreground = Brushes.LimeGreen;
                        }
                    } else {
                        TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusIdle;
                        TextStatus.Foreground = Brushes.Goldenrod;
                    }
                }
                ToolTipService.SetToolTip(ImageOnAir, PlayoutHDMI.Properties.Resources.String_HDMIon);
            } else {
                TextStatus.Text = PlayoutHDMI.Properties.Resources.String_StatusHDMIoff;
                TextStatus.Foreground = Brushes.Red;
                ToolTipService.SetToolTip(ImageOnAir, PlayoutHDMI.Properties.Resources.String_HDMIoff);
            }
            UpdatePlayerControls();
            UpdateCurrentPlayTime();
            RemoteButtonsInterface_UpdateLEDs();
        }

        private void UpdatePlayerControls() {
            // Play is disabled while a stream plays, since Playback_PlayPause pauses only seekable
            // media.
            ButtonPlay.IsEnabled = isOutputActive && activePlaylist != null && (!isPlaying || activeClip == null || !activeClip.IsStream);
            ButtonPrev.IsEnabled = isOutputActive && activePlaylist != null && CanPlay_Prev();
            ButtonNext.IsEnabled = isOutputActive && activePlaylist != null && CanPlay_Next();
            ButtonStop.IsEnabled = isOutputActive && activePlaylist != null;
            // Pause artwork while paused, play artwork while playing, inactive image otherwise.
            ButtonPlayImage.Source = isPlaying ? isPaused ? imagePauseActive : imagePlayActive : imagePlayInactive;
            ButtonPlay.Background = isPlaying ? brushButtonOn : brushButtonOff;
            // Stop looks active only when a playlist is loaded on a live output and nothing is
            // playing.
            if((!(isOutputActive && activePlaylist != null)) || isPlaying) {
                ButtonStopImage.Source = imageStopInactive;
                ButtonStop.Background = brushButtonOff;
            } else {
                ButtonStopImage.Source = imageStopActive;
                ButtonStop.Background = brushButtonOn;
            }
            // While a Prev or Next flash timer runs, its highlight is left alone; the timer's tick
            // resets it.
            if(!dispatcherTimerImagePrev.IsEnabled) {
                ButtonPrevImage.Source = imagePrevInactive;
                ButtonPrev.Background = brushButtonOff;
            }
            if(!dispatcherTimerImageNext.IsEnabled) {
                ButtonNextImage.Source = imageNextInactive;
                ButtonNext.Background = brushButtonOff;
            }

            // Output and settings can't be changed mid-playback unless the clip has ended.
            ButtonOutput.IsEnabled = !isPlaying || isEnded;
            ButtonSettings.IsEnabled = !isPlaying || isEnded;

            // Each control refresh drops the meters to silence; level lines from the audio filter
            // raise them again while sound plays.
            UpdateAudioLevelMeter(0.0, 0.0);
        }

        /// <summary>
        /// Stops playback completely, makes a fresh clone the active playlist with no current clip
        /// and, if it has items, cues the first. forcePlay starts playback at once, as for
        /// scheduled starts; otherwise the first clip is only cued.
        /// </summary>
        private void PlaylistLoad(Playlist playlist, bool forcePlay) {
            Playback_Stop(false);

            activePlaylistIndex = Playlists.IndexOf(playlist);
            activePlaylistSwitcherButton = playlist.SwitcherButton;

            // Cloning keeps edits in the current-playlist view from reaching the stored playlist;
            // loading again starts from the stored version.
            activePlaylist = (Playlist)playlist.Clone();
            activePlaylist.CurrentClipIndex = -1;
            // CanCue gets the output state here, and again from Output_On, Output_Off and after
            // files are added.
            activePlaylist.CanCue(isOutputActive);

            ListBoxCurrentPlaylist.ItemsSource = activePlaylist.Items;

            CheckBoxPlaylistLoop.IsEnabled = true;
            CheckBoxPlaylistLoop.IsChecked = activePlaylist.Loop;

            UpdatePlaylistInfo();
            UpdateStatus();

            // An empty playlist loads but cues nothing, so Play has no clip to start.
            if(activePlaylist.Items.Count > 0) {
                Cue(activePlaylist.Items[0], false, forcePlay);
            }
        }

        /// <summary>
        /// Loads the first non-skipped playlist after activePlaylistIndex. If none follows, the
        /// index drops to -1 and a second pass searches from the start; if both passes find
        /// nothing, nothing is loaded. Example: five playlists, index 3, playlist 4 skipped: pass
        /// one finds nothing, pass two loads playlist 0.
        /// </summary>
        private void PlaylistLoadNext() {
            // Find the next playlist after the current playlist index,
            // if none is found start again from the beginning.
            for(int count = 0; count < 2; count++) {
                foreach(var playlist in Playlists) {
                    if(playlist._IsSkippedOnPrevNext)
                        continue;

                    if(Playlists.IndexOf(playlist) > activePlaylistIndex) {
                        PlaylistLoad(playlist, false);
                        return;
                    }
                }

                activePlaylistIndex = -1;
            }
        }

        /// <summary>
        /// Mirror of PlaylistLoadNext: walks the list backwards for a non-skipped playlist before
        /// the index, and on a miss sets the index to Count so the second pass starts at the last
        /// one.
        /// </summary>
        private void PlaylistLoadPrev() {
            // Find the previous playlist before the current playlist index,
            // if none is found start again from the end.
            for(int count = 0; count < 2; count++) {
                foreach(var playlist in Playlists.Reverse()) {
                    if(playlist._IsSkippedOnPrevNext)
                        continue;

                    if(Playlists.IndexOf(playlist) < activePlaylistIndex) {
                        PlaylistLoad(playlist, false);
                        return;
                    }
                }

                activePlaylistIndex = Playlists.Count;
            }
        }

        /// <summary>
        /// Resets the playlist position readout to zero; the live position returns with the next
        /// UpdateCurrentPlayTime. The progress maximum is set only when a playlist is loaded.
        /// </summary>
        private void UpdatePlaylistInfo() {
            if(activePlaylist == null) {
                TextCurrentPlaylistName.Text = PlayoutHDMI.Properties.Resources.String_Noplaylistloaded;
                TextCurrentPlaylistRemain.Text = PlaylistItem.EmptyDuration();
                ButtonAddFile.IsEnabled = false;
            } else {
                TextCurrentPlaylistName.Text = activePlaylist.Name;
                TextCurrentPlaylistRemain.Text = PlaylistItem.FormatDuration(activePlaylist.Duration);
                this.ProgressCurrentPlaylistPosition.Maximum = activePlaylist.Duration;
                ButtonAddFile.IsEnabled = true;
            }
            ProgressCurrentPlaylistPosition.Value = 0;
            TextCurrentPlaylistPosition.Text = PlaylistItem.EmptyDuration();
        }

        /// <summary>
        /// Shows the cued clip's name, address and thumbnail, or a black image and empty times when
        /// no clip is active.
        /// </summary>
        private void UpdateCurrentClipInfo() {
            if(activeClip != null) {
                TextCurrentClipName.Text = activeClip.Name;
                TextCurrentClipURL.Text = activeClip.MRL;
                ImageCurrentClipThumbnail.Source = activeClip.Thumbnail;
                ProgressCurrentClipPosition.Maximum = activeClip.Duration;
            } else {
                TextCurrentClipName.Text = PlayoutHDMI.Properties.Resources.String_Nocliploaded;
                TextCurrentClipURL.Text = "";
                ImageCurrentClipThumbnail.Source = imageBlack;
                TextCurrentClipPosition.Text = PlaylistItem.EmptyDuration();
                TextCurrentClipRemain.Text = PlaylistItem.EmptyDuration();
                ProgressCurrentClipPosition.Value = 0;
            }
        }

        /// <summary>
        /// Positions use Duration's unit, tenths of a second: files divide the player time in
        /// milliseconds by 100, streams take whole elapsed seconds times 10, so 12.7 s into a
        /// stream gives 120. Both are capped at the clip's Duration, so a stream with Duration 0
        /// stays at 0. Playlist position and remaining time are then taken from activePlaylist.
        /// </summary>
        private void UpdateCurrentPlayTime() {
            if(videoPlayer != null && activeClip != null) {
                if(activeClip.IsStream) {
                    this.activePlaylist.CurrentClipPosition = Math.Min(activeClip.Duration, (int)(DateTime.Now - activeClipStartTime).TotalSeconds * 10);
                } else {
                    this.activePlaylist.CurrentClipPosition = Math.Min(activeClip.Duration, (int)(videoPlayer.Time / 100));
                }
                ProgressCurrentClipPosition.Value = activePlaylist.CurrentClipPosition;
                TextCurrentClipPosition.Text = PlaylistItem.FormatDuration(activePlaylist.CurrentClipPosition);
                TextCurrentClipRemain.Text = PlaylistItem.FormatDuration(activeClip.Duration - activePlaylist.CurrentClipPosition);

                ProgressCurrentPlaylistPosition.Value = activePlaylist.PlaylistPosition;
                TextCurrentPlaylistPosition.Text = PlaylistItem.FormatDuration(activePlaylist.PlaylistPosition);
                TextCurrentPlaylistRemain.Text = PlaylistItem.FormatDuration(activePlaylist.Duration - activePlaylist.PlaylistPosition);
            }
        }

        /// <summary>
        /// Builds a vertical gradient in which pairs of stops at one offset make hard edges: gray
        /// from the top to 1 - level, green below, and red between 1 - level and 0.1 once the level
        /// reaches the red mark. For 0.95: gray 0 to 0.05, red 0.05 to 0.1, green 0.1 to 1. For
        /// 0.5: gray to 0.5, green below.
        /// </summary>
        public static LinearGradientBrush GetAudioLevelMeterBrush(double currentLevel) {
            LinearGradientBrush vBrush = new LinearGradientBrush();
            vBrush.StartPoint = new System.Windows.Point(0.5, 0);
            vBrush.EndPoint = new System.Windows.Point(0.5, 1);
            vBrush.GradientStops.Add(new GradientStop(Colors.Gray, 0.0));
            vBrush.GradientStops.Add(new GradientStop(Colors.Gray, 1 - currentLevel));
            if(currentLevel >= audioLevelRedMark) {
                vBrush.GradientStops.Add(new GradientStop(Colors.Red, 1 - (currentLevel)));
                vBrush.GradientStops.Add(new GradientStop(Colors.Red, 1 - (audioLevelRedMark)));
                vBrush.GradientStops.Add(new GradientStop(Colors.LimeGreen, 1 - (audioLevelRedMark)));
                vBrush.GradientStops.Add(new GradientStop(Colors.LimeGreen, 1.0));
            } else {
                vBrush.GradientStops.Add(new GradientStop(Colors.LimeGreen, 1 - (currentLevel)));
                vBrush.GradientStops.Add(new GradientStop(Colors.LimeGreen, 1.0));
            }
            return vBrush;
        }

        /// <summary>
        /// Redraws a bar only after a change of at least 0.05, so 0.50 to 0.53 keeps the old bar;
        /// at or below 0.05 a change of 0.001 is enough, so a bar rising from silence shows at
        /// once. Each redraw creates a new brush.
        /// </summary>
        private void UpdateAudioLevelMeter(double levelLeft, double levelRight) {
            if((Math.Abs(currentAudioLevelLeft - levelLeft) >= 0.05) || (currentAudioLevelLeft <= 0.05 && Math.Abs(currentAudioLevelLeft - levelLeft) >= 0.001)) {
                currentAudioLevelLeft = levelLeft;
                AudioLevelLeft.Fill = GetAudioLevelMeterBrush(levelLeft);
            }
            if((Math.Abs(currentAudioLevelRight - levelRight) >= 0.05) || (currentAudioLevelRight <= 0.05 && Math.Abs(currentAudioLevelRight - levelRight) >= 0.001)) {
                currentAudioLevelRight = levelRight;
                AudioLevelRight.Fill = GetAudioLevelMeterBrush(levelRight);
            }
        }

        #endregion

        #region Playlist button events

        /// <summary>
        /// Each row's button carries its Playlist as DataContext; loading here cues without
        /// playing.
        /// </summary>
        private void Button_Playlist_Load_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            Playlist playlist = (Playlist)button.DataContext;
            PlaylistLoad(playlist, false);
        }

        /// <summary>
        /// The editor works on a clone, and the stored playlist is replaced only when the editor is
        /// accepted, so cancelling discards every change; an already loaded copy is not updated.
        /// </summary>
        private void Button_Playlist_Edit_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            Playlist playlist = (Playlist)button.DataContext;
            Playlist tempPlaylist = (Playlist)playlist.Clone();
            if(PlaylistEditorWindow.Show(this, tempPlaylist, clipNameCache)) {
                Playlists[Playlists.IndexOf(playlist)] = tempPlaylist;
                UpdateClipNameCache(tempPlaylist);
                Save();
            }
        }

        /// <summary>
        /// The copy is stored only if the editor is accepted; its name starts with the localized
        /// copy prefix.
        /// </summary>
        private void Button_Playlist_Clone_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            Playlist playlist = (Playlist)button.DataContext;
            Playlist newPlaylist = (Playlist)playlist.Clone();
            newPlaylist.Name = PlayoutHDMI.Properties.Resources.String_Copyof + playlist.Name;
            if(PlaylistEditorWindow.Show(this, newPlaylist, clipNameCache)) {
                Playlists.Add(newPlaylist);
                UpdateClipNameCache(newPlaylist);
                Save();
            }
        }

        /// <summary>
        /// Writes one playlist as its own document, with ToXML's second argument true; such files
        /// are what import, drop and auto-import read.
        /// </summary>
        private void Button_Playlist_Export_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            Playlist playlist = (Playlist)button.DataContext;
            SaveFileDialog exportPlaylistDialog = new SaveFileDialog();
            exportPlaylistDialog.Filter = PlayoutHDMI.Properties.Resources.String_Playlistfiles + "|*.playlist";
            if(exportPlaylistDialog.ShowDialog().GetValueOrDefault()) {
                try {
                    XmlTextWriter writer = new XmlTextWriter(exportPlaylistDialog.FileName, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 2;
                    writer.WriteStartDocument();
                    playlist.ToXML(writer, true);
                    writer.WriteEndDocument();
                    writer.Close();
                } catch {
                    MessageBoxWarning.Show(this, PlayoutHDMI.Properties.Resources.String_ExportError);
                }
            }
        }

        private void Button_Playlist_Load_Delete(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            Playlist playlist = (Playlist)button.DataContext;
            // The question box opens at the button's top-right corner.
            if(MessageBoxQuestion.Show(this, string.Format(PlayoutHDMI.Properties.Resources.String_Deleteplaylist, playlist.Name), false, button.PointToScreen(new System.Windows.Point(button.ActualWidth, 0))) == MessageBoxResult.OK) {
                // After removal the index reset makes next/previous playlist restart from the
                // ends; a loaded copy keeps playing.
                Playlists.Remove(playlist);
                Save();
                activePlaylistIndex = -1;
            }
        }

        /// <summary>
        /// A blank playlist is stored only if the editor is accepted.
        /// </summary>
        private void ButtonNewPlaylist_Click(object sender, RoutedEventArgs e) {
            Playlist playlist = new Playlist();
            if(PlaylistEditorWindow.Show(this, playlist, clipNameCache)) {
                Playlists.Add(playlist);
                Save();
            }
        }

        /// <summary>
        /// Reads a Playlist root element; a file that fails to load or parse shows the import
        /// warning and adds nothing.
        /// </summary>
        private void ButtonImportPlaylist_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog importPlaylistDialog = new OpenFileDialog();
            importPlaylistDialog.CheckFileExists = true;
            importPlaylistDialog.Filter = PlayoutHDMI.Properties.Resources.String_Playlistfiles + "|*.playlist";
            if(importPlaylistDialog.ShowDialog().GetValueOrDefault()) {
                try {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(importPlaylistDialog.FileName);
                    Playlist playlist = new Playlist(xmlDocument.SelectSingleNode("Playlist"));
                    Playlists.Add(playlist);
                    Save();
                    UpdateClipNameCache(playlist);
                } catch {
                    MessageBoxWarning.Show(this, PlayoutHDMI.Properties.Resources.String_ImportError);
                }
            }
        }

        /// <summary>
        /// Refuses the drop unless DragEnter found a playlist file, and marks the event handled.
        /// </summary>
        private void ListBoxPlaylists_HandleAllowDrop(DragEventArgs e) {
            if(!this.isListBoxPlaylistsDropOK) {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        bool isListBoxPlaylistsDropOK = false;

        /// <summary>
        /// Decides once per drag whether any dragged file is a playlist; DragOver and DragLeave
        /// reuse that answer.
        /// </summary>
        private void ListBoxPlaylists_DragEnter(object sender, DragEventArgs e) {
            isListBoxPlaylistsDropOK = false;
            if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var filenameArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach(string fileName in filenameArray) {
                    if(VideoFiles.isPlaylistFile(fileName)) {
                        isListBoxPlaylistsDropOK = true;
                        break;
                    }
                }
            }
            ListBoxPlaylists_HandleAllowDrop(e);
        }

        private void ListBoxPlaylists_DragOver(object sender, DragEventArgs e) {
            ListBoxPlaylists_HandleAllowDrop(e);
        }

        private void ListBoxPlaylists_DragLeave(object sender, DragEventArgs e) {
            ListBoxPlaylists_HandleAllowDrop(e);
        }

        /// <summary>
        /// Imports each playlist file on its own; one failing file is skipped silently and the rest
        /// are still added.
        /// </summary>
        private void ListBoxPlaylists_Drop(object sender, DragEventArgs e) {
            if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var filenameArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach(string fileName in filenameArray) {
                    if(VideoFiles.isPlaylistFile(fileName)) {
                        try {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.XmlResolver = null;
                            xmlDocument.Load(fileName);
                            Playlist playlist = new Playlist(xmlDocument.SelectSingleNode("Playlist"));
                            Playlists.Add(playlist);
                            Save();
                            UpdateClipNameCache(playlist);
                        } catch {
                        }
                    }
                }
            }
        }

        #endregion

        #region Current Playlist Add Files

        /// <summary>
        /// The new clip starts with duration 0; CheckCurrentClipDuration fills it in once the clip
        /// plays. activePlaylist is checked again after the modal dialog returns.
        /// </summary>
        private void ButtonAddFile_Click(object sender, RoutedEventArgs e) {
            if(activePlaylist != null) {
                OpenFileDialog addFileDialog = new OpenFileDialog();
                addFileDialog.CheckFileExists = true;
                addFileDialog.Filter = PlayoutHDMI.Properties.Resources.String_Videofiles + "|*.m2v;*.m4v;*.mpg;*.mpeg2;*.divx;*.dv;*.m1v;*.m2ts;*.mkv;*.mov;*.mp4;*.ts;*.vob;*.avi;*.wmv;";
                if(addFileDialog.ShowDialog().Value && activePlaylist != null) {
                    string path = addFileDialog.FileName;
                    // Name comes from the cache, else the file name without extension: a path
                    // ending in intro.mp4 becomes intro.
                    var playlistItem = new PlaylistItem(clipNameCache.ContainsKey(path) ? clipNameCache[path] : System.IO.Path.GetFileNameWithoutExtension(path), path, 0);
                    activePlaylist.AddItem(playlistItem);
                    activePlaylist.CanCue(isOutputActive);
                    UpdatePlaylistInfo();
                }
            }
        }

        #endregion

        #region Current Playlist Events

        private void ListBoxCurrentPlaylist_HandleAllowDrop(DragEventArgs e) {
            if(!this.isListBoxCurrentPlaylistDropOK) {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        bool isListBoxCurrentPlaylistDropOK = false;

        /// <summary>
        /// Accepts a drag only with a playlist loaded and at least one video file among the files.
        /// </summary>
        private void ListBoxCurrentPlaylist_DragEnter(object sender, DragEventArgs e) {
            isListBoxCurrentPlaylistDropOK = false;
            if(activePlaylist != null && e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var filenameArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach(string fileName in filenameArray) {
                    if(VideoFiles.isVideoFile(fileName)) {
                        isListBoxCurrentPlaylistDropOK = true;
                        break;
                    }
                }
            }
            ListBoxCurrentPlaylist_HandleAllowDrop(e);
        }

        private void ListBoxCurrentPlaylist_DragOver(object sender, DragEventArgs e) {
            ListBoxCurrentPlaylist_HandleAllowDrop(e);
        }

        private void ListBoxCurrentPlaylist_DragLeave(object sender, DragEventArgs e) {
            ListBoxCurrentPlaylist_HandleAllowDrop(e);
        }

        /// <summary>
        /// Non-video files in a mixed drop are ignored; CanCue runs once after all files are added.
        /// </summary>
        private void ListBoxCurrentPlaylist_Drop(object sender, DragEventArgs e) {
            if(activePlaylist != null && e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var filenameArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach(string fileName in filenameArray) {
                    if(VideoFiles.isVideoFile(fileName)) {
                        var playlistItem = new PlaylistItem(clipNameCache.ContainsKey(fileName) ? clipNameCache[fileName] : System.IO.Path.GetFileNameWithoutExtension(fileName), fileName, 0);
                        activePlaylist.AddItem(playlistItem);
                    }
                }
                activePlaylist.CanCue(isOutputActive);
                UpdatePlaylistInfo();
            }
        }

        /// <summary>
        /// An indeterminate box counts as off. Only the loaded copy's Loop changes, and controls
        /// refresh because Prev and Next availability depends on it.
        /// </summary>
        private void CheckBoxPlaylistLoop_Click(object sender, RoutedEventArgs e) {
            activePlaylist.Loop = CheckBoxPlaylistLoop.IsChecked.GetValueOrDefault() && CheckBoxPlaylistLoop.IsChecked.HasValue;
            UpdatePlayerControls();
        }

        /// <summary>
        /// Single-clip mode stops Cue from carrying playback on into the next clip.
        /// </summary>
        private void CheckBoxPlaylistSingle_Click(object sender, RoutedEventArgs e) {
            this.isSingleClipMode = CheckBoxPlaylistSingle.IsChecked.GetValueOrDefault() && CheckBoxPlaylistSingle.IsChecked.HasValue;
        }

        /// <summary>
        /// Cueing from the list passes fromSamePlaylist true, so the clip autoplays when playback
        /// runs unpaused and single-clip mode is off; while paused it is only cued.
        /// </summary>
        private void Button_PlaylistItem_Cue_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            PlaylistItem playlistItem = (PlaylistItem)button.DataContext;
            Cue(playlistItem, true, false);
        }

        /// <summary>
        /// Moves within the loaded copy only, by the item's Index.
        /// </summary>
        private void Button_PlaylistItem_MoveUp_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            PlaylistItem playlistItem = (PlaylistItem)button.DataContext;
            activePlaylist.MoveItemUp(playlistItem.Index);
        }

        private void Button_PlaylistItem_MoveDown_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            PlaylistItem playlistItem = (PlaylistItem)button.DataContext;
            activePlaylist.MoveItemDown(playlistItem.Index);
        }

        /// <summary>
        /// After removal the times refresh so the remaining playlist time matches the shorter list.
        /// </summary>
        private void Button_PlaylistItem_Remove_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            PlaylistItem playlistItem = (PlaylistItem)button.DataContext;
            activePlaylist.RemoveItem(playlistItem.Index);
            UpdatePlaylistInfo();
            if(activePlaylist != null && activeClip != null) {
                UpdateCurrentPlayTime();
            }
        }

        #endregion

        #region Switcher Interface

        /// <summary>
        /// Maps a configured button action to a command: 1 play/pause, 2 and 3 previous and next
        /// clip when output is live with a playlist loaded, 4 and 5 previous and next playlist.
        /// Other values load the first playlist whose SwitcherButton equals the action minus 5, so
        /// action 7 loads the playlist set to button 2.
        /// </summary>
        void Remote_ButtonPressed(int Action) {
            switch(Action) {
                case 1: // Play / Pause
                    if(isOutputActive && activePlaylist != null) {
                        Playback_PlayPause();
                    }
                    break;
                case 2: // Prev
                    if(isOutputActive && activePlaylist != null) {
                        Playback_Prev();
                    }
                    break;
                case 3: // Next
                    if(isOutputActive && activePlaylist != null) {
                        Playback_Next(false);
                    }
                    break;
                case 4: // Prev Playlist
                    PlaylistLoadPrev();
                    break;
                case 5: // Next Playlist
                    PlaylistLoadNext();
                    break;
                default: // Load a playlist
                    int switcher = Action - 5;
                    foreach(Playlist playlist in Playlists) {
                        if(playlist.SwitcherButton == switcher) {
                            PlaylistLoad(playlist, false);
                            break;
                        }
                    }
                    break;
            }
            // LEDs are recomputed after every press so they match the new state.
            RemoteButtonsInterface_UpdateLEDs();
        }

        #endregion

        #region Output and Media Player

        /// <summary>
        /// Switches the HDMI display on, creates the render window over its rectangle and a player
        /// drawing into it, and subscribes the player events. On failure the warning shows and
        /// output stays off.
        /// </summary>
        private void Output_On() {
            if(!isOutputActive) {
                int outputMode = Properties.Settings.Default.OutputMode;
                // OutputMode indexes these three tables together, from 0 to 5: mode 1 is 1920x1080
                // at 50, mode 4 is 1280x720 at 50.
                int displayWidth = new[] { 1920, 1920, 1920, 1920, 1280, 1280 }[outputMode];
                int displayHeight = new[] { 1080, 1080, 1080, 1080, 720, 720 }[outputMode];
                int displayRefresh = new[] { 25, 50, 30, 60, 50, 60 }[outputMode];
                
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if(!HDMI.On(Properties.Settings.Default.OutputAdapter, displayWidth, displayHeight, displayRefresh)) {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    MessageBoxWarning.Show(this, PlayoutHDMI.Properties.Resources.String_FailedHDMI);
                    return;
                }

                renderForm = new RenderForm();
                renderForm.ShowInTaskbar = false;

                renderForm.Location = new System.Drawing.Point(HDMI.DisplayRect.Left, HDMI.DisplayRect.Top);
                renderForm.Size = new System.Drawing.Size(HDMI.DisplayRect.Width, HDMI.DisplayRect.Height);

                videoPlayer = mediaPlayerFactory.CreatePlayer<IVideoPlayer>();

                // The player gets the form's handle before the form is shown; reading Handle
                // creates the window handle when needed.
                videoPlayer.WindowHandle = renderForm.Handle;

                renderForm.Show();

                // The player ignores key and mouse input on the output window.
                videoPlayer.KeyInputEnabled = false;
                videoPlayer.MouseInputEnabled = false;

                videoPlayer.Events.TimeChanged += VideoPlayer_TimeChanged;
                videoPlayer.Events.MediaEnded += VideoPlayer_MediaEnded;
                videoPlayer.Events.PlayerEncounteredError += VideoPlayer_EncounteredError;
                videoPlayer.Events.PlayerPlaying += VideoPlayer_PlayerPlaying;
                videoPlayer.Events.PlayerPaused += VideoPlayer_PlayerPaused;
                videoPlayer.Events.PlayerStopped += VideoPlayer_PlayerStopped;
                ImageOnAir.Source = imageOnAir;
                isOutputActive = true;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                UpdateStatus();
                if(activePlaylist != null) {
                    activePlaylist.CanCue(isOutputActive);
                }
            }
        }

        /// <summary>
        /// Stops playback first, so the media are released before the player is disposed, then
        /// closes the render window and switches the display off unless NoRestoreDisplays is set.
        /// </summary>
        private void Output_Off() {
            if(isOutputActive) {
                Playback_Stop();

                if(videoPlayer != null) {
                    videoPlayer.Events.TimeChanged -= VideoPlayer_TimeChanged;
                    videoPlayer.Events.MediaEnded -= VideoPlayer_MediaEnded;
                    videoPlayer.Events.PlayerEncounteredError -= VideoPlayer_EncounteredError;
                    videoPlayer.Dispose();
                    videoPlayer = null;
                }

                if(renderForm != null) {
                    renderForm.Close();
                    renderForm.Dispose();
                    renderForm = null;
                }

                // With NoRestoreDisplays set the display stays as Output_On left it.
                if(!Properties.Settings.Default.NoRestoreDisplays) {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    HDMI.Off();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }

                ImageOnAir.Source = imageOffAir;
                isOutputActive = false;
                UpdateStatus();

                if(activePlaylist != null) {
                    activePlaylist.CanCue(isOutputActive);
                }
            }
        }

        /// <summary>
        /// Fills in the length of a clip added with duration 0 once the media reports it, divided
        /// by 100 into Duration's unit, then calls Arrange and redraws the playlist and clip
        /// readouts. Afterwards Duration is no longer 0, so later playing and time events skip it.
        /// </summary>
        private void CheckCurrentClipDuration() {
            if(activeClip != null && activeClip.Duration == 0 && mediaFromFile != null && mediaFromFile.Duration > 0) {
                activeClip.Duration = (int)(mediaFromFile.Duration / 100);
                activePlaylist.Arrange();
                UpdatePlaylistInfo();
                UpdateCurrentClipInfo();
            }
        }

        #endregion

        #region Player controls
        /// <summary>
        /// Space toggles play/pause; leaving Handled false lets the key still reach the focused
        /// control.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if(e.Key == System.Windows.Input.Key.Space) {
                Playback_PlayPause();
                e.Handled = false;
            }
        }

        private void ButtonOutput_Click(object sender, RoutedEventArgs e) {
            if(!isOutputActive) {
                Output_On();
            } else {
                Output_Off();
            }
        }

        private void ButtonPlay_Click(object sender, RoutedEventArgs e) {
            Playback_PlayPause();
        }

        /// <summary>
        /// Lights the button for the 0.4 s flash timer, then steps back.
        /// </summary>
        private void ButtonPrev_Click(object sender, RoutedEventArgs e) {
            ButtonPrevImage.Source = imagePrevActive;
            ButtonPrev.Background = brushButtonOn;
            dispatcherTimerImagePrev.Start();
            Playback_Prev();
        }

        /// <summary>
        /// One-shot: the tick disables its own timer and restores the idle look.
        /// </summary>
        void dispatcherTimerImagePrev_Tick(object sender, EventArgs e) {
            dispatcherTimerImagePrev.IsEnabled = false;
            ButtonPrevImage.Source = imagePrevInactive;
            ButtonPrev.Background = brushButtonOff;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e) {
            ButtonNextImage.Source = imageNextActive;
            ButtonNext.Background = brushButtonOn;
            dispatcherTimerImageNext.Start();
            Playback_Next(false);
        }

        void dispatcherTimerImageNext_Tick(object sender, EventArgs e) {
            dispatcherTimerImageNext.IsEnabled = false;
            ButtonNextImage.Source = imageNextInactive;
            ButtonNext.Background = brushButtonOff;
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e) {
            Playback_Stop();
        }
        #endregion

        #region MediaPlayer Events

        /// <summary>
        /// Player events set the flags directly and post UI work to the Dispatcher, so it runs on
        /// the window's thread. A file cued without autoplay plays muted until this first playing
        /// event and is paused here when seekable, leaving it ready to start; clearing isCueing
        /// keeps later playing events from pausing it again.
        /// </summary>
        private void VideoPlayer_PlayerPlaying(object sender, EventArgs e) {
            this.isPlaying = true;
            this.isPaused = false;
            this.isEnded = false;
            if(this.isCueing) {
                this.isCueing = false;
                if(videoPlayer.IsSeekable)
                    videoPlayer.Pause();
            }
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                CheckCurrentClipDuration();
                UpdateStatus();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Only the paused flag changes; isPlaying stays true, so Play shows pause artwork.
        /// </summary>
        private void VideoPlayer_PlayerPaused(object sender, EventArgs e) {
            this.isPaused = true;
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                UpdateStatus();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Stopped clears playing and sets ended, so the status falls back to ready or error and
        /// output and settings unlock.
        /// </summary>
        private void VideoPlayer_PlayerStopped(object sender, EventArgs e) {
            this.isPlaying = false;
            this.isPaused = false;
            this.isEnded = true;
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                UpdateStatus();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Reapplies the clip's volume on every time update, then on the UI thread checks the
        /// duration, takes a thumbnail if the clip has none yet, and refreshes the times.
        /// </summary>
        private void VideoPlayer_TimeChanged(object sender, Declarations.Events.MediaPlayerTimeChanged e) {
            if(activeClip != null) {
                this.videoPlayer.Volume = activeClip.Volume;
            }
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                CheckCurrentClipDuration();
                // A file clip showing on the output gets a thumbnail once, 128 pixels wide.
                if(videoPlayer != null && activeClip != null && !activeClip.IsStream && !File.Exists(activeClip.ThumbnailFileName) && videoPlayer.TakeSnapshot(activeClip.ThumbnailFileName, 128, 0)) {
                    activeClip.RefreshThumbnail();
                    UpdateCurrentClipInfo();
                }
                UpdateCurrentPlayTime();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// End of media advances like Next but with bClipEnded true, so after the last clip of a
        /// non-looping playlist playback stops.
        /// </summary>
        private void VideoPlayer_MediaEnded(object sender, EventArgs e) {
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                Playback_Next(true);
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Marks the window and the clip as failed before stopping, so the status shows the error
        /// and the item keeps its flag until cued again.
        /// </summary>
        private void VideoPlayer_EncounteredError(object sender, EventArgs e) {
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                if(activeClip != null) {
                    this.isError = true;
                    activeClip.IsError = true;
                }
                Playback_Stop();
            }), DispatcherPriority.Render);
        }

        #endregion

        #region Clip Info and UI

        /// <summary>
        /// Runs every 100 ms for a started stream, refreshing the times and reapplying the volume.
        /// </summary>
        private void ActiveStreamPlaybackTimer_Tick(object sender, EventArgs e) {
            UpdateCurrentPlayTime();
            if(videoPlayer != null && activeClip != null && activeClip.IsStream) {
                this.videoPlayer.Volume = activeClip.Volume;
                // A stream with a Duration advances once the elapsed time reaches it. One without
                // (Duration 0) plays until it ends by itself.
                if(activeClip.Duration > 0 && this.activePlaylist.CurrentClipPosition >= activeClip.Duration) {
                    Playback_Next(true);
                }
            }
        }

        /// <summary>
        /// Does nothing when no stream timer exists, so Playback_Stop can call it on every stop.
        /// </summary>
        private void ActiveStreamPlaybackTimer_Stop() {
            if(activeStreamPlaybackTimer != null) {
                activeStreamPlaybackTimer.Tick -= ActiveStreamPlaybackTimer_Tick;
                activeStreamPlaybackTimer.Stop();
                activeStreamPlaybackTimer = null;
            }
        }

        /// <summary>
        /// Opens a clip in the player and decides whether it plays; with output off nothing
        /// happens. autoplay holds with forcePlay, or when playback runs unpaused within the same
        /// playlist and single-clip mode is off.
        /// </summary>
        private void Cue(PlaylistItem clip, bool fromSamePlaylist, bool forcePlay) {
            if(!isOutputActive)
                return;

            bool autoplay = forcePlay || (isPlaying && !isPaused && fromSamePlaylist && !isSingleClipMode);
            // The previous media goes with prepareForNextClip, so the status and readouts aren't
            // reset before the new clip opens.
            this.Playback_Stop(prepareForNextClip: true);
            this.isCueing = false;
            this.isError = false;
            this.activeClip = clip;
            activeClip.IsError = false;
            this.activePlaylist.CurrentClipIndex = activePlaylist.Items.IndexOf(clip);
            this.ListBoxCurrentPlaylist.ScrollIntoView(this.activeClip);
            // Streams are opened but not started unless autoplay; their position comes from the
            // timer and activeClipStartTime, not from the player.
            if(activeClip.IsStream) {
                this.mediaStream = this.mediaPlayerFactory.CreateMedia<IMedia>(activeClip.MRL);
                this.videoPlayer.Open(mediaStream);
                this.activeStreamPlaybackTimer = new DispatcherTimer();
                activeStreamPlaybackTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                activeStreamPlaybackTimer.Tick += new EventHandler(ActiveStreamPlaybackTimer_Tick);
                this.activeClipStartTime = DateTime.Now;

                if(autoplay) {
                    // Flags are set before Play, so the status shows playing at once, ahead of the
                    // player's own event.
                    this.isPlaying = true;
                    this.isPaused = false;
                    this.isEnded = false;
                    this.UpdateStatus();
                    this.activeStreamPlaybackTimer.Start();
                    this.videoPlayer.Play();
                    this.videoPlayer.Volume = activeClip.Volume;
                    this.videoPlayer.Mute = false;
                }
            } else {
                // Files always start playing; without autoplay they play muted with isCueing set
                // until PlayerPlaying pauses them.
                this.mediaFromFile = this.mediaPlayerFactory.CreateMedia<Declarations.Media.IMediaFromFile>(activeClip.MRL);
                this.videoPlayer.Open(mediaFromFile);
                if(!autoplay)
                    this.isCueing = true;
                this.videoPlayer.Play();
                this.videoPlayer.Volume = activeClip.Volume;
                this.videoPlayer.Mute = this.isCueing;
            }
            UpdatePlayerControls();
            UpdateCurrentClipInfo();
            UpdateCurrentPlayTime();
        }

        /// <summary>
        /// With nothing playing, starts the loaded playlist from its first clip. While playing it
        /// calls Pause, which libVLC treats as a toggle, so the same call also resumes; media that
        /// reports itself not seekable is left running.
        /// </summary>
        private void Playback_PlayPause() {
            if(!isOutputActive || activePlaylist == null) {
                return;
            }

            // Cleared first so a pending playing event doesn't pause what the user just started.
            this.isCueing = false;

            if(!isPlaying) {
                if(activePlaylist.Items.Count > 0) {
                    Cue(activePlaylist.Items[0], true, true);
                }
            } else {
                if(this.activeClip != null) {
                    if(this.videoPlayer.IsSeekable) {
                        this.videoPlayer.Pause();
                    }

                    this.videoPlayer.Volume = activeClip.Volume;
                    // Unmuting lifts the mute a cued file was opened with.
                    this.videoPlayer.Mute = false;
                }
            }
        }

        /// <summary>
        /// Previous is possible from any clip but the first, and from the first only when looping;
        /// with no clip cued it isn't.
        /// </summary>
        private bool CanPlay_Prev() {
            if(activeClip != null) {
                if(activeClip == activePlaylist.Items.First()) {
                    if(activePlaylist.Loop) {
                        return true;
                    }
                } else {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Next is possible from any clip but the last, and from the last only when looping; with
        /// no clip cued it isn't.
        /// </summary>
        private bool CanPlay_Next() {
            if(activeClip != null) {
                if(activeClip == activePlaylist.Items.Last()) {
                    if(activePlaylist.Loop) {
                        return true;
                    }
                } else {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// At the first clip with looping on, wraps to the last; without looping nothing happens.
        /// fromSamePlaylist is true, so running playback continues into the new clip.
        /// </summary>
        private void Playback_Prev() {
            if(!isOutputActive) {
                return;
            }

            if(activeClip != null) {
                if(activeClip == activePlaylist.Items.First()) {
                    if(activePlaylist.Loop) {
                        Cue(activePlaylist.Items[activePlaylist.Items.Count - 1], true, false);
                    }
                } else {
                    Cue(activePlaylist.Items[activePlaylist.Items.IndexOf(activeClip) - 1], true, false);
                }
            }
        }

        /// <summary>
        /// Wraps from the last clip to the first when looping. At the end without looping, playback
        /// stops only when the clip ended by itself; a manual Next on the last clip does nothing.
        /// </summary>
        private void Playback_Next(bool bClipEnded) {
            if(!isOutputActive) {
                return;
            }

            if(activeClip != null) {
                if(activeClip == activePlaylist.Items.Last()) {
                    if(activePlaylist.Loop) {
                        Cue(activePlaylist.Items[0], true, false);
                        return;
                    }
                } else {
                    Cue(activePlaylist.Items[activePlaylist.Items.IndexOf(activeClip) + 1], true, false);
                    return;
                }
            }
            if(bClipEnded) {
                Playback_Stop();
            }
        }

        /// <summary>
        /// Stops the player and releases the current media. With prepareForNextClip, as Cue uses
        /// it, the clip and index stay for the clip about to open; otherwise the playlist forgets
        /// its current clip and the readouts reset. Without a player, output is off and nothing
        /// changes.
        /// </summary>
        private void Playback_Stop(bool prepareForNextClip = false) {
            ActiveStreamPlaybackTimer_Stop();
            if(videoPlayer != null) {
                videoPlayer.Stop();
                if(mediaFromFile != null) {
                    mediaFromFile.Dispose();
                    mediaFromFile = null;
                }
                if(mediaStream != null) {
                    mediaStream.Dispose();
                    mediaStream = null;
                }
                if(!prepareForNextClip) {
                    if(activePlaylist != null) {
                        activePlaylist.CurrentClipIndex = -1;
                    }
                    activeClip = null;
                    UpdatePlaylistInfo();
                    UpdateCurrentClipInfo();
                }
                UpdateStatus();
            }
        }

        #endregion

        #region Switcher Interface

        /// <summary>
        /// Set by the UI thread and read by the switcher thread; volatile so the loop sees the
        /// change.
        /// </summary>
        volatile bool _shouldStop;
        /// <summary>
        /// Raised by UpdateLEDs when any LED changed; the switcher thread sends and then clears it.
        /// </summary>
        volatile bool _shouldUpdateLEDs;
        /// <summary>
        /// The action list is read by index for these five buttons, and UpdateLEDs indexes
        /// _switcherButtonPressed by action, so the setting is expected to hold exactly five
        /// values.
        /// </summary>
        const int numSwitcherButtons = 5;
        int[] _switcherButtonActions;
        /// <summary>
        /// Per-button LED state written by the UI thread and packed by the switcher thread: 0 off,
        /// 1 lit, 2 for a paused play button; only the first five entries are used.
        /// </summary>
        volatile byte[] LEDs = new byte[16];
        /// <summary>
        /// Press countdowns in timer ticks; a nonzero value forces the LED lit.
        /// </summary>
        int[] _switcherButtonPressed = new int[numSwitcherButtons];

        void RemoteButtonsInterface_RequestStop() {
            _shouldStop = true;
        }

        /// <summary>
        /// Runs on the background thread until _shouldStop is set. Each round it opens a UDP client
        /// to port 9020 if needed, sends LED states when changed or due, polls for a button report
        /// and posts the first newly pressed button to the UI thread. Errors drop the client and
        /// retry after a pause.
        /// </summary>
        void RemoteButtonsInterface_MainLoop() {
            string address = Properties.Settings.Default.SwitcherIPAddress;
            bool displayedError = false;
            bool doExit = false;
            bool LEDsNeedRefreshing = true;
            UInt16 prevButtons = 0;
            UdpClient udpClient = null;
            DateTime lastLEDUpload = DateTime.Now;
            // The first two bytes stay fixed; only the first 7 bytes are sent, two fixed and one
            // per button.
            byte[] request = new byte[18];
            request[0] = 0x00;
            request[1] = 0x02;
            while(!_shouldStop || doExit) {
                if(udpClient == null) {
                    // After an error, wait a second before trying to connect again.
                    if(displayedError) {
                        displayedError = false;
                        Thread.Sleep(1000);
                    } else {
                        try {
                            IPAddress addr;
                            // An unparseable address never creates a client, so the loop sleeps
                            // 500 ms per round until stopped.
                            if(IPAddress.TryParse(address, out addr)) {
                                udpClient = new UdpClient();
                                // Connect on UDP only fixes the peer and sends nothing, so an
                                // absent switcher shows up later as a failed send or receive.
                                udpClient.Connect(addr, 9020);
                                udpClient.Client.ReceiveTimeout = 50;
                                udpClient.Client.SendTimeout = 100;
                            }
                        } catch {
                            if(udpClient != null) {
                                udpClient.Close();
                                udpClient = null;
                            }
                            displayedError = true;
                        }
                    }
                }
                if(udpClient != null) {
                    if(_shouldUpdateLEDs || LEDsNeedRefreshing) {
                        for(int i = 0; i < numSwitcherButtons; i++) {
                            // Each byte holds the button index in the low nibble and its LED state
                            // in the high nibble: button 3 in state 2 gives 3 | 0x20 = 0x23.
                            request[2 + i] = (byte)(i | ((LEDs[i] & 0x0F) << 4));
                        }
                        try {
                            // Flags clear only after a successful send, so a failed one is retried
                            // once a new client connects.
                            udpClient.Send(request, 7);
                            lastLEDUpload = DateTime.Now;
                            _shouldUpdateLEDs = false;
                            LEDsNeedRefreshing = false;
                        } catch {
                            udpClient.Close();
                            udpClient = null;
                            displayedError = true;
                        }
                    }
                }

                if(udpClient != null) {
                    try {
                        IPEndPoint RemoteIpEndPoint = null;
                        // Poll takes microseconds, so with no data this returns almost at once and
                        // the 50 ms sleep below sets the pace.
                        if(udpClient.Client.Poll(50, SelectMode.SelectRead)) {
                            Byte[] receivedBytes = udpClient.Receive(ref RemoteIpEndPoint);
                            // Shorter packets are ignored; a report needs the opcode and the
                            // bitmask, two bytes each.
                            if(receivedBytes.Length >= 4) {
                                var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(receivedBytes));
                                // Values arrive in network byte order; opcode 1 carries a 16-bit
                                // button bitmask.
                                Int16 opcode = IPAddress.NetworkToHostOrder(reader.ReadInt16());
                                if(opcode == 1) // Button report
                                {
                                    UInt16 buttons = (UInt16)IPAddress.NetworkToHostOrder(reader.ReadInt16());
                                    for(int i = 0; i < numSwitcherButtons; i++) {
                                        int i1 = (1 << i);
                                        // Keeps bits set now but not before, the newly pressed
                                        // ones: previous 0b0001 and now 0b0011 give 0b0010, button
                                        // 1. Only the lowest such button per report is handled.
                                        if(((prevButtons ^ buttons) & buttons & i1) == i1) {
                                            // Button change to up state
                                            Dispatcher.BeginInvoke(new System.Action(() => {
                                                // The 5 starts the LED countdown that Timer_Elapsed
                                                // decrements.
                                                _switcherButtonPressed[i] = 5;
                                                Remote_ButtonPressed(_switcherButtonActions[i]);
                                            }));
                                            // Breaking at once also keeps i from advancing after
                                            // the queued action captured it, so the action reads
                                            // the pressed button's index.
                                            break;
                                        }
                                    }
                                    // prevButtons updates on every report, releases included, so a
                                    // held button fires once.
                                    prevButtons = buttons;
                                }
                            }
                        } else {
                            Thread.Sleep(50);
                        }
                    } catch {
                    }
                } else {
                    // No client: pause before the next connection attempt.
                    Thread.Sleep(500);
                }

                if(udpClient != null && !LEDsNeedRefreshing) {
                    // Refresh LEDs if needed
                    if((DateTime.Now - lastLEDUpload).TotalSeconds >= 5) {
                        LEDsNeedRefreshing = true;
                    }
                }
            }
            if(udpClient != null) {
                udpClient.Close();
                udpClient = null;
            }
        }

        /// <summary>
        /// Clears the stop flag and, only when a switcher address is set, parses the action list,
        /// for example "1,2,3,6,7", and starts the loop; a non-numeric entry throws from int.Parse.
        /// Without an address no thread exists and UpdateLEDs returns early.
        /// </summary>
        void RemoteButtonsInterface_Start() {
            _shouldStop = false;
            if(string.IsNullOrEmpty(Properties.Settings.Default.SwitcherIPAddress)) {
                return;
            }
            string[] actionStrings = Properties.Settings.Default.SwitcherButtonActions.Split(new char[] { ',' });
            _switcherButtonActions = actionStrings.Select(s => int.Parse(s)).ToArray();
            _remoteButtonsInterfaceThread = new Thread(RemoteButtonsInterface_MainLoop);
            _remoteButtonsInterfaceThread.IsBackground = true;
            _remoteButtonsInterfaceThread.Name = "Switcher Interface";
            _remoteButtonsInterfaceThread.Start();
        }

        /// <summary>
        /// Requests the stop and waits for the loop to finish its current round, which can include
        /// its sleeps.
        /// </summary>
        void RemoteButtonsInterface_Stop() {
            if(_remoteButtonsInterfaceThread != null) {
                RemoteButtonsInterface_RequestStop();
                _remoteButtonsInterfaceThread.Join();
                _remoteButtonsInterfaceThread = null;
            }
        }

        /// <summary>
        /// Recomputes each button's LED on the UI thread and flags the switcher thread only when
        /// some value changed, so unchanged states send nothing beyond the 5 s refresh.
        /// </summary>
        void RemoteButtonsInterface_UpdateLEDs() {
            if(_remoteButtonsInterfaceThread == null) {
                return;
            }
            bool didUpdateLEDs = false;
            for(int i = 0; i < _switcherButtonActions.Length; i++) {
                byte nextLEDState = 0;
                if(_switcherButtonPressed[i] != 0) {
                    nextLEDState = 1;
                } else {
                    switch(_switcherButtonActions[i]) {
                        case 0: // nothing
                        case 2: // prev
                        case 3: // next
                        case 4: // previous playlist
                        case 5: // next playlist
                            break;
                        case 1: // play/pause
                            // The play button shows 1 while playing and 2 while paused; stopped
                            // leaves it at 0.
                            if(isPlaying) {
                                if(isPaused) {
                                    nextLEDState = 2;
                                } else {
                                    nextLEDState = 1;
                                }
                            }
                            break;
                        default: // playlist activator
                            // Activator actions map as in Remote_ButtonPressed: action 7 lights
                            // while the loaded playlist has switcher button 2.
                            int switcher = _switcherButtonActions[i] - 5;
                            if(switcher == activePlaylistSwitcherButton)
                                nextLEDState = 1;
                            break;
                    }
                }
                // Only real changes count, so repeated calls with the same state raise no flag.
                if(LEDs[i] != nextLEDState) {
                    LEDs[i] = nextLEDState;
                    didUpdateLEDs = true;
                }
            }
            if(didUpdateLEDs) {
                _shouldUpdateLEDs = true;
            }
        }

        private Thread _remoteButtonsInterfaceThread;

        #endregion

        #region TCP Audio Level Meter

        /// <summary>
        /// Serves one connection at a time: reads lines until the sender closes, posts each level
        /// line to the UI thread, then arms the next accept. Any exception besides IOException ends
        /// listening for the rest of the run.
        /// </summary>
        private void DoAcceptTcpClientCallback(IAsyncResult arg) {
            try {
                using(TcpClient client = tcpListenerAudioBargraph.EndAcceptTcpClient(arg)) {
                    NetworkStream netStream = client.GetStream();
                    StreamReader netReader = new StreamReader(netStream, System.Text.Encoding.ASCII);
                    while(!netReader.EndOfStream) {
                        string Message = netReader.ReadLine();
                        // Only lines with this prefix carry levels; others are read and ignored.
                        if(Message.StartsWith("@audiobargraph_v audiobargraph_v-i_values")) {
                            // Message is declared inside the loop, so each queued action keeps its
                            // own line.
                            Dispatcher.BeginInvoke(new System.Action(() => {
                                // Levels still queued when the output is switched off are dropped.
                                if(videoPlayer == null)
                                    return;
                                double valueLeft = 0.0;
                                double valueRight = 0.0;
                                // Levels come from fixed columns, characters 42 to 49 for left and
                                // 51 to 58 for right; a line too short for the right value shows
                                // the left level on both bars.
                                if(Message.Length >= 50) {
                                    valueLeft = double.Parse(Message.Substring(42, 8), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if(Message.Length >= 59) {
                                    valueRight = double.Parse(Message.Substring(51, 8), System.Globalization.CultureInfo.InvariantCulture);
                                } else {
                                    valueRight = valueLeft;
                                }

                                // Scales by player volume as a percentage, then clamps to 0..1: a
                                // level of 0.8 at volume 50 gives 0.4, and at volume 150 gives
                                // 1.2, clamped to 1.0.
                                valueLeft = valueLeft * videoPlayer.Volume / 100.0;
                                valueRight = valueRight * videoPlayer.Volume / 100.0;

                                UpdateAudioLevelMeter(Math.Max(0.0, Math.Min(1.0, valueLeft)), Math.Max(0.0, Math.Min(1.0, valueRight)));
                            }), DispatcherPriority.Render);
                        }
                    }
                }
                // Accepting again after the sender closes lets the player reconnect.
                tcpListenerAudioBargraph.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), null);
            } catch(IOException) {
                // A reset connection ends like a closed one, so listening resumes too.
                tcpListenerAudioBargraph.BeginAcceptTcpClient(new AsyncCallback(DoAcceptTcpClientCallback), null);
            } catch {
            }
        }
        #endregion
    }
}
