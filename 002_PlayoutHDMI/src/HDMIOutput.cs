/*
 * Drives a second display as an output through the user32 display-settings APIs. On() first calls
 * Off() to clear earlier state. It then builds a DisplayConfiguration to find the primary adapter
 * and secondary adapters offering the requested width and height at 32 bits per pixel, and picks
 * device names, falling back to \\.\DISPLAY1 and \\.\DISPLAY2. SetDisplayConfiguration then places
 * the secondary to the right of the primary in that mode. IsOn becomes true only once the
 * secondary appears in Screen.AllScreens, with DisplayRect holding its working area; Off()
 * detaches the secondary and clears the names.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace PlayoutHDMI
{
    class HDMIOutput
    {
        // PInvoke with Interop Services

        [Flags]
        public enum ChangeDisplaySettingsFlags : uint
        {
            CDS_NONE = 0x00000000,
            CDS_UPDATEREGISTRY = 0x00000001,
            CDS_TEST = 0x00000002,
            CDS_FULLSCREEN = 0x00000004,
            CDS_GLOBAL = 0x00000008,
            CDS_SET_PRIMARY = 0x00000010,
            CDS_VIDEOPARAMETERS = 0x00000020,
            CDS_ENABLE_UNSAFE_MODES = 0x00000100,
            CDS_DISABLE_UNSAFE_MODES = 0x00000200,
            CDS_RESET = 0x40000000,
            CDS_RESET_EX = 0x20000000,
            CDS_NORESET = 0x10000000
        }

        /// <summary>
        /// Snapshot of the display adapters taken once in the constructor; the readonly fields are
        /// filled there and not changed afterwards.
        /// </summary>
        public class DisplayConfiguration
        {
            /// <summary>
            /// Set when the adapter flagged both attached and primary reports more than one
            /// monitor.
            /// </summary>
            public readonly bool IsCloneModeActive;

            /// <summary>
            /// First non-mirroring adapter flagged both attached and primary; its strings stay null
            /// when no adapter qualifies.
            /// </summary>
            public readonly DisplayDevice PrimaryDevice;

            /// <summary>
            /// Non-primary adapters that have a monitor and at least one mode passing the
            /// constructor's filter, in enumeration order.
            /// </summary>
            public readonly List<DisplayDevice> SecondaryDevices;

            public struct DisplayDevice
            {
                public string DeviceName;
                public string DeviceDescription;
                public string MonitorDescription;

                public DisplayDevice(string _DeviceName, string _DeviceDescription, string _MonitorDescription)
                {
                    DeviceName = _DeviceName;
                    DeviceDescription = _DeviceDescription;
                    MonitorDescription = _MonitorDescription;
                }
            }

            /// <summary>
            /// A required value of 0 acts as a wildcard. On passes (width, height, 32, 0), so a
            /// mode of 1920x1080 at 32 bpp matches a 1920x1080 request at any refresh rate.
            /// </summary>
            public DisplayConfiguration(int nRequiredWidth = 0, int nRequiredHeight = 0, int nRequiredBPP = 0, int nRequiredFreq = 0)
            {
                IsCloneModeActive = false;
                PrimaryDevice = new DisplayDevice();
                SecondaryDevices = new List<DisplayDevice>();

                // Adapters are enumerated by index with a null device until EnumDisplayDevices
                // returns false; cb must hold the struct size before each call.
                for (uint DeviceId = 0; ; DeviceId++)
                {
                    DISPLAY_DEVICE Device = new DISPLAY_DEVICE();
                    Device.cb = Marshal.SizeOf(Device);

                    if (!EnumDisplayDevices(IntPtr.Zero, DeviceId, ref Device, 0))
                        break;

                    // Mirroring drivers are left out of both the primary and the secondary
                    // results.
                    if ((Device.StateFlags & DisplayDeviceStateFlags.MirroringDriver) == DisplayDeviceStateFlags.MirroringDriver)
                        continue;

                    // Only the first adapter that is both attached and primary is recorded,
                    // because DeviceName is no longer empty after that.
                    if (string.IsNullOrEmpty(PrimaryDevice.DeviceName) && (Device.StateFlags & (DisplayDeviceStateFlags.AttachedToDesktop | DisplayDeviceStateFlags.PrimaryDevice)) == (DisplayDeviceStateFlags.AttachedToDesktop | DisplayDeviceStateFlags.PrimaryDevice))
                    {
                        PrimaryDevice.DeviceName = Device.DeviceName;
                        PrimaryDevice.DeviceDescription = Device.DeviceString;
                    }

                    string MonitorDescription = null;
                    // Passing the adapter name enumerates its monitors; only the first monitor's
                    // string is kept, and a further monitor on the attached primary adapter marks
                    // clone mode.
                    for (uint MonitorId = 0; ; MonitorId++)
                    {
                        DISPLAY_DEVICE Monitor = new DISPLAY_DEVICE();
                        Monitor.cb = Marshal.SizeOf(Monitor);

                        if (!EnumDisplayDevices(Device.DeviceName, MonitorId, ref Monitor, 0))
                            break;

                        if (string.IsNullOrEmpty(MonitorDescription))
                            MonitorDescription = Monitor.DeviceString;
                        else if ((Device.StateFlags & (DisplayDeviceStateFlags.AttachedToDesktop | DisplayDeviceStateFlags.PrimaryDevice)) == (DisplayDeviceStateFlags.AttachedToDesktop | DisplayDeviceStateFlags.PrimaryDevice))
                            IsCloneModeActive = true;
                    }

                    // An adapter with no monitor is skipped entirely, so it can neither supply the
                    // primary monitor description nor become a secondary.
                    if (string.IsNullOrEmpty(MonitorDescription))
                        continue;

                    // The primary test here checks only the primary flag, not attachment; the
                    // first primary adapter with a monitor supplies MonitorDescription.
                    if ((Device.StateFlags & DisplayDeviceStateFlags.PrimaryDevice) == DisplayDeviceStateFlags.PrimaryDevice)
                    {
                        if (string.IsNullOrEmpty(PrimaryDevice.MonitorDescription))
                            PrimaryDevice.MonitorDescription = MonitorDescription;
                    }
                    else
                    {
                        bool IsSuitable = false;
                        // Modes are read by index until EnumDisplaySettings fails; the first mode
                        // passing all four filters ends the search.
                        for (int nModeNum = 0; ; nModeNum++)
                        {
                            DEVMODE Mode = new DEVMODE();
                            Mode.dmSize = (short)Marshal.SizeOf(Mode);
                            Mode.dmDriverExtra = 0;

                            if (!EnumDisplaySettings(Device.DeviceName, nModeNum, ref Mode))
                                break;

                            if (nRequiredWidth == 0 || nRequiredWidth == Mode.dmPelsWidth)
                                if (nRequiredHeight == 0 || nRequiredHeight == Mode.dmPelsHeight)
                                    if (nRequiredBPP == 0 || nRequiredBPP == Mode.dmBitsPerPel)
                                        if (nRequiredFreq == 0 || nRequiredFreq == Mode.dmDisplayFrequency)
                                        {
                                            IsSuitable = true;
                                            break;
                                        }
                        }

                        if (IsSuitable)
                            SecondaryDevices.Add(new DisplayDevice(Device.DeviceName, Device.DeviceString, MonitorDescription));
                    }
                }
            }
        }

        /// <summary>
        /// Explicit offsets reproduce the native layout, in which printer and display fields share
        /// bytes: dmPosition at 44 overlays dmOrientation through dmPaperWidth,
        /// dmDisplayOrientation and dmDisplayFixedOutput overlay dmScale through dmPrintQuality,
        /// and dmDisplayFlags shares 116 with dmNup. This code reads and writes only the
        /// display-side fields.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct DEVMODE
        {
            public const int CCHDEVICENAME = 32;
            public const int CCHFORMNAME = 32;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;

            [FieldOffset(32)]
            public Int16 dmSpecVersion;

            [FieldOffset(34)]
            public Int16 dmDriverVersion;

            /// <summary>
            /// Every caller sets this to Marshal.SizeOf of the struct before passing it, so the API
            /// knows how much of the struct is present.
            /// </summary>
            [FieldOffset(36)]
            public Int16 dmSize;

            [FieldOffset(38)]
            public Int16 dmDriverExtra;

            [FieldOffset(40)]
            public DM dmFields;

            [FieldOffset(44)]
            Int16 dmOrientation;

            [FieldOffset(46)]
            Int16 dmPaperSize;

            [FieldOffset(48)]
            Int16 dmPaperLength;

            [FieldOffset(50)]
            Int16 dmPaperWidth;

            [FieldOffset(52)]
            Int16 dmScale;

            [FieldOffset(54)]
            Int16 dmCopies;

            [FieldOffset(56)]
            Int16 dmDefaultSource;

            [FieldOffset(58)]
            Int16 dmPrintQuality;

            [FieldOffset(44)]
            public POINTL dmPosition;

            [FieldOffset(52)]
            public int dmDisplayOrientation;

            [FieldOffset(56)]
            public int dmDisplayFixedOutput;

            [FieldOffset(60)]
            public short dmColor;

            [FieldOffset(62)]
            public short dmDuplex;

            [FieldOffset(64)]
            public short dmYResolution;

            [FieldOffset(66)]
            public short dmTTOption;

            [FieldOffset(68)]
            public short dmCollate;

            [FieldOffset(72)]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;

            [FieldOffset(102)]
            public Int16 dmLogPixels;

            [FieldOffset(104)]
            public Int32 dmBitsPerPel;

            [FieldOffset(108)]
            public Int32 dmPelsWidth;

            [FieldOffset(112)]
            public Int32 dmPelsHeight;

            [FieldOffset(116)]
            public DM dmDisplayFlags;

            [FieldOffset(116)]
            public int dmNup;

            [FieldOffset(120)]
            public Int32 dmDisplayFrequency;
        }

        /// <summary>
        /// Sequential layout with fixed-length strings; cb must be set to Marshal.SizeOf before
        /// each EnumDisplayDevices call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAY_DEVICE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// Result codes of ChangeDisplaySettingsEx; callers treat anything other than Successful as
        /// failure, apart from one retry on BadMode.
        /// </summary>
        private enum DISP_CHANGE
        {
            Successful = 0,
            Restart = 1,
            Failed = -1,
            BadMode = -2,
            NotUpdated = -3,
            BadFlags = -4,
            BadParam = -5,
            BadDualView = -6
        }

        [Flags()]
        private enum DM : int
        {
            Orientation = 0x00000001,
            PaperSize = 0x00000002,
            Interlaced = 0x00000002,
            PaperLength = 0x00000004,
            PaperWidth = 0x00000008,
            Scale = 0x00000010,
            Position = 0x00000020,
            NUP = 0x00000040,
            DisplayOrientation = 0x00000080,
            Copies = 0x00000100,
            DefaultSource = 0x00000200,
            PrintQuality = 0x00000400,
            Color = 0x00000800,
            Duplex = 0x00001000,
            YResolution = 0x00002000,
            TTOption = 0x00004000,
            Collate = 0x00008000,
            FormName = 0x00010000,
            LogPixels = 0x00020000,
            BitsPerPixel = 0x00040000,
            PelsWidth = 0x00080000,
            PelsHeight = 0x00100000,
            DisplayFlags = 0x00200000,
            DisplayFrequency = 0x00400000,
            ICMMethod = 0x00800000,
            ICMIntent = 0x01000000,
            MediaType = 0x02000000,
            DitherType = 0x04000000,
            PanningWidth = 0x08000000,
            PanningHeight = 0x10000000,
            DisplayFixedOutput = 0x20000000
        }

        [Flags()]
        private enum DisplayDeviceStateFlags : int
        {
            AttachedToDesktop = 0x1,
            MultiDriver = 0x2,
            PrimaryDevice = 0x4,
            MirroringDriver = 0x8,
            VGACompatible = 0x10,
            Removable = 0x20,
            ModesPruned = 0x8000000,
            Remote = 0x4000000,
            Disconnect = 0x2000000
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINTL
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Passed as the mode number to read the mode that is active now rather than an entry from
        /// the mode list.
        /// </summary>
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int ENUM_REGISTRY_SETTINGS = -2;

        /// <summary>
        /// Overload taking an adapter name, used to enumerate that adapter's monitors.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// Overload taking IntPtr.Zero as the device, used to enumerate adapters.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool EnumDisplayDevices(IntPtr lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll")]
        static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);

        /// <summary>
        /// Called with null device and null mode, this applies the changes stored earlier with
        /// CDS_NORESET.
        /// </summary>
        [DllImport("user32.dll")]
        static extern DISP_CHANGE ChangeDisplaySettingsEx(IntPtr lpszDeviceName, IntPtr lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeInfoArrayElements, IntPtr modeInfoArray, uint Flags);

        // HDMIOutput

        private string PrimaryDisplayDeviceName = "";
        /// <summary>
        /// Names chosen by On and cleared by Off; an empty string means not chosen yet.
        /// </summary>
        private string SecondaryDisplayDeviceName = "";
        /// <summary>
        /// True only after SetDisplayConfiguration has found the secondary in Screen.AllScreens.
        /// </summary>
        private bool IsOn;
        private Rectangle _DisplayRect;
        /// <summary>
        /// Working area of the secondary screen; it keeps its last value after Off.
        /// </summary>
        public Rectangle DisplayRect
        {
            get { return _DisplayRect; }
        }

        private NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns IsOn rather than the result of SetDisplayConfiguration. A requested name that is
        /// not among SecondaryDevices leaves SecondaryDisplayDeviceName empty, so the \\.\DISPLAY2
        /// default is used instead.
        /// </summary>
        public bool On(string SecondaryMonitorDeviceName, int nWidth, int nHeight, int nOutputFreq)
        {
            Off();

            Logger.Info("On()");

            // Depth is fixed at 32 bpp and frequency 0 is a wildcard, so adapters are filtered on
            // width and height only.
            var DispConfig = new DisplayConfiguration(nWidth, nHeight, 32, 0);

            if (!string.IsNullOrEmpty(DispConfig.PrimaryDevice.DeviceName) && (DispConfig.SecondaryDevices.Count > 0))
            {
                if (string.IsNullOrEmpty(SecondaryMonitorDeviceName))
                {
                    // An empty request takes the first suitable secondary in enumeration order.
                    SecondaryDisplayDeviceName = DispConfig.SecondaryDevices[0].DeviceName;
                }
                else
                {                    
                    foreach (var x in DispConfig.SecondaryDevices)
                    {
                        if (SecondaryMonitorDeviceName == x.DeviceName)
                        {
                            SecondaryDisplayDeviceName = x.DeviceName;
                            break;
                        }
                    }
                }
                PrimaryDisplayDeviceName = DispConfig.PrimaryDevice.DeviceName;
            }
            else if (DispConfig.IsCloneModeActive)
            {
                // Reached when no primary was found or no secondary qualified, but clone mode is
                // on; SetDisplayConfig is called with no path or mode arrays and flags 4 | 128,
                // and any exception is ignored. The device names then come from the defaults
                // below.
                try
                {
                    SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, 4 | 128);
                }
                catch { }
            }

            // Fixed device names are used when detection left a name empty.
            if (string.IsNullOrEmpty(PrimaryDisplayDeviceName))
            {
                PrimaryDisplayDeviceName = @"\\.\DISPLAY1";
            }
            if (string.IsNullOrEmpty(SecondaryDisplayDeviceName))
            {
                SecondaryDisplayDeviceName = @"\\.\DISPLAY2";
            }

            SetDisplayConfiguration(true, nWidth, nHeight, nOutputFreq);
            return IsOn;
        }

        /// <summary>
        /// Reconfigures only when IsOn is set, but always clears the names so that the next On
        /// chooses them afresh.
        /// </summary>
        public void Off()
        {
            if (IsOn)
            {
                Logger.Info("Off()");

                SetDisplayConfiguration(false);
                IsOn = false;
            }
            PrimaryDisplayDeviceName = "";
            SecondaryDisplayDeviceName = "";
        }

        /// <summary>
        /// Set true puts the secondary into the given mode to the right of the primary; Set false
        /// detaches it. Returns false at the first failing step, leaving any changes already made
        /// in place.
        /// </summary>
        private bool SetDisplayConfiguration(bool Set, int nWidth = 0, int nHeight = 0, int nFreq = 0)
        {
            Logger.Info("SetDisplayConfiguration({0}, {1}, {2}, {3})", Set, nWidth, nHeight, nFreq);
            Logger.Info("SetDisplayConfiguration({0}, {1})", PrimaryDisplayDeviceName, SecondaryDisplayDeviceName);

            DEVMODE Primary = new DEVMODE();
            Primary.dmSize = (short)Marshal.SizeOf(Primary);
            // The primary's current mode is read here and written back at the origin below;
            // failure aborts before anything is changed.
            if (!EnumDisplaySettings(PrimaryDisplayDeviceName, ENUM_CURRENT_SETTINGS, ref Primary))
            {
                Logger.Error("EnumDisplaySettings(1) failed");
                return false;
            }

            bool DoChange = true;
            DEVMODE Secondary = new DEVMODE();
            Secondary.dmSize = (short)Marshal.SizeOf(Secondary);
            // If the secondary already runs the requested mode exactly, all changes are skipped,
            // but the check and screen lookup below still run. Example: secondary at 1920x1080, 32
            // bpp, 50 Hz with a request of 1920x1080 at 50 leaves DoChange false.
            if ((Set) && EnumDisplaySettings(SecondaryDisplayDeviceName, ENUM_CURRENT_SETTINGS, ref Secondary))
            {
                Logger.Info("EnumDisplaySettings(2) = {0}, {1}, {2}, {3}", Secondary.dmPelsWidth, Secondary.dmPelsHeight, Secondary.dmBitsPerPel, Secondary.dmDisplayFrequency);
                if ((Secondary.dmPelsWidth == nWidth) && (Secondary.dmPelsHeight == nHeight) && (Secondary.dmBitsPerPel == 32) && (Secondary.dmDisplayFrequency == nFreq))
                    DoChange = false;
            }

            if (DoChange)
            {
                // The primary keeps its own current mode and is moved to 0,0; CDS_NORESET stores
                // the change without applying it yet.
                Primary.dmFields = DM.Position | DM.BitsPerPixel | DM.PelsWidth | DM.PelsHeight;
                Primary.dmPosition.x = 0;
                Primary.dmPosition.y = 0;

                var r = ChangeDisplaySettingsEx(PrimaryDisplayDeviceName, ref Primary, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_NORESET, IntPtr.Zero);
                Logger.Info("ChangeDisplaySettingsEx(1) = {0}", r);

                if (r != DISP_CHANGE.Successful)
                {
                    return false;
                }

                if (Set)
                {
                    Secondary = new DEVMODE();
                    Secondary.dmSize = (short)Marshal.SizeOf(Secondary);

                    // The secondary's x position equals the primary's width, so a 1920-wide
                    // primary puts the secondary at x 1920, adjoining its right edge.
                    Secondary.dmFields = DM.Position | DM.BitsPerPixel | DM.PelsWidth | DM.PelsHeight | DM.DisplayFlags | DM.DisplayFrequency;
                    Secondary.dmBitsPerPel = 32;
                    Secondary.dmPelsWidth = nWidth;
                    Secondary.dmPelsHeight = nHeight;
                    Secondary.dmPosition.x = Primary.dmPelsWidth;
                    Secondary.dmPosition.y = 0;
                    Secondary.dmDisplayFrequency = nFreq;
                    // Below 50 Hz the display flags get 0x2, the value the DM enum also names
                    // Interlaced.
                    if (nFreq < 50)
                    {
                        Secondary.dmDisplayFlags = DM.PaperSize;
                    }
                }
                else
                {
                    // An all-zero mode apart from the field mask gives width, height and position
                    // of 0, which asks Windows to detach the display.
                    Secondary = new DEVMODE();
                    Secondary.dmSize = (short)Marshal.SizeOf(Secondary);
                    Secondary.dmFields = DM.Position | DM.PelsWidth | DM.PelsHeight;
                }
                Thread.Sleep(500);

                r = ChangeDisplaySettingsEx(SecondaryDisplayDeviceName, ref Secondary, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_NORESET, IntPtr.Zero);
                Logger.Info("ChangeDisplaySettingsEx(2) = {0}", r);
                // If a sub-50 Hz mode is refused as BadMode, it is retried once with the display
                // flags removed.
                if ((r == DISP_CHANGE.BadMode) && (nFreq < 50))
                {
                    Secondary.dmFields &= ~DM.DisplayFlags;
                    Secondary.dmDisplayFlags = 0;
                    r = ChangeDisplaySettingsEx(SecondaryDisplayDeviceName, ref Secondary, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_NORESET, IntPtr.Zero);
                    Logger.Info("ChangeDisplaySettingsEx(3) = {0}", r);
                }
                if (r != DISP_CHANGE.Successful)
                {
                    return false;
                }

                // Applies both staged changes together.
                r = ChangeDisplaySettingsEx(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_NONE, IntPtr.Zero);
                Logger.Info("ChangeDisplaySettingsEx(4) = {0}", r);
                if (r != DISP_CHANGE.Successful)
                {
                    return false;
                }

                if (Set)
                {
                    // After the combined apply, the secondary mode is set again without
                    // CDS_NORESET, so this call takes effect directly.
                    r = ChangeDisplaySettingsEx(SecondaryDisplayDeviceName, ref Secondary, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY, IntPtr.Zero);
                    Logger.Info("ChangeDisplaySettingsEx(5) = {0}", r);
                    if (r != DISP_CHANGE.Successful)
                    {
                        return false;
                    }
                }
            }

            // Width and height must match exactly; frequency is compared only when the reported
            // depth is 32. If the current mode cannot be read, this check and the one-second wait
            // are skipped.
            if (Set)
            {
                Secondary = new DEVMODE();
                Secondary.dmSize = (short)Marshal.SizeOf(Secondary);
                if (EnumDisplaySettings(SecondaryDisplayDeviceName, ENUM_CURRENT_SETTINGS, ref Secondary))
                {
                    Logger.Info("EnumDisplaySettings(3) = {0}, {1}, {2}, {3}", Secondary.dmPelsWidth, Secondary.dmPelsHeight, Secondary.dmBitsPerPel, Secondary.dmDisplayFrequency);
                    if ((Secondary.dmPelsWidth != nWidth) || (Secondary.dmPelsHeight != nHeight) || ((Secondary.dmBitsPerPel == 32) && (Secondary.dmDisplayFrequency != nFreq)))
                    {
                        return false;
                    }
                    Thread.Sleep(1000);
                }

                // Screens are matched by prefix: the first N characters of each screen name are
                // compared, N being the secondary name's length, 12 for \\.\DISPLAY2. Shorter
                // names are skipped so that Substring cannot throw.
                foreach (var x in Screen.AllScreens)
                {
                    if (x.DeviceName.Length >= SecondaryDisplayDeviceName.Length)
                    {
                        Logger.Info("AllScreens = {0}", x.DeviceName.Substring(0, SecondaryDisplayDeviceName.Length));
                        if (x.DeviceName.Substring(0, SecondaryDisplayDeviceName.Length) == SecondaryDisplayDeviceName)
                        {
                            _DisplayRect = x.WorkingArea;
                            Logger.Info("DisplayScreen = {0},{1} {2}x{3}", _DisplayRect.Left, _DisplayRect.Top, _DisplayRect.Width, _DisplayRect.Height);
                            IsOn = true;
                            break;
                        }
                    }
                }
              
                // No matching screen leaves IsOn false and reports failure.
                if (!IsOn)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
