using System.Configuration;

namespace PlayoutHDMI.Properties {
    // The user settings with their defaults, kept by .NET's settings provider.
    internal sealed class Settings : ApplicationSettingsBase {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        // Settings of an earlier version are copied once on the first start.
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired {
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        // The settings window opens before the output is first switched on.
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool FirstStart {
            get { return (bool)this["FirstStart"]; }
            set { this["FirstStart"] = value; }
        }

        // English or Русский, used at the next start. Empty: chosen from the system.
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Language {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double MainWindowLeft {
            get { return (double)this["MainWindowLeft"]; }
            set { this["MainWindowLeft"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double MainWindowTop {
            get { return (double)this["MainWindowTop"]; }
            set { this["MainWindowTop"] = value; }
        }

        // 0 until the window is first closed.
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double MainWindowWidth {
            get { return (double)this["MainWindowWidth"]; }
            set { this["MainWindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double MainWindowHeight {
            get { return (double)this["MainWindowHeight"]; }
            set { this["MainWindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MainWindowMaximized {
            get { return (bool)this["MainWindowMaximized"]; }
            set { this["MainWindowMaximized"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SingleClipMode {
            get { return (bool)this["SingleClipMode"]; }
            set { this["SingleClipMode"] = value; }
        }

        // 0 to 5: 1080p25, 1080p50, 1080p30, 1080p60, 720p50, 720p60.
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OutputMode {
            get { return (int)this["OutputMode"]; }
            set { this["OutputMode"] = value; }
        }

        // Device name of the output display. Empty: the first suitable one.
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputAdapter {
            get { return (string)this["OutputAdapter"]; }
            set { this["OutputAdapter"] = value; }
        }

        // The output is switched on at start.
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoOutput {
            get { return (bool)this["AutoOutput"]; }
            set { this["AutoOutput"] = value; }
        }

        // The displays are left as they are when the output is switched off.
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool NoRestoreDisplays {
            get { return (bool)this["NoRestoreDisplays"]; }
            set { this["NoRestoreDisplays"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Deinterlace {
            get { return (bool)this["Deinterlace"]; }
            set { this["Deinterlace"] = value; }
        }

        // Address of the switcher panel. Empty: no panel.
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SwitcherIPAddress {
            get { return (string)this["SwitcherIPAddress"]; }
            set { this["SwitcherIPAddress"] = value; }
        }

        // One action per panel button: 0 nothing, 1 play/pause, 2 previous, 3 next, 4 previous
        // playlist, 5 next playlist, 6 and up the playlist whose SwitcherButton is the action - 5.
        [UserScopedSetting]
        [DefaultSettingValue("1,2,3,4,5")]
        public string SwitcherButtonActions {
            get { return (string)this["SwitcherButtonActions"]; }
            set { this["SwitcherButtonActions"] = value; }
        }

        // Playlist files in AutoImportFolder are imported.
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoImportPlaylists {
            get { return (bool)this["AutoImportPlaylists"]; }
            set { this["AutoImportPlaylists"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AutoImportFolder {
            get { return (string)this["AutoImportFolder"]; }
            set { this["AutoImportFolder"] = value; }
        }
    }
}
