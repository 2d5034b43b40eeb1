/*
 * Stops at once if another process with the same name is already running; otherwise it picks the
 * resource culture from the saved Language setting, or from the OS culture when that is empty,
 * before normal startup continues. On a duplicate, base.OnStartup is skipped, so the Startup event
 * and Application_Startup never run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Diagnostics;

namespace PlayoutHDMI
{
    public enum MessageBoxQuestionResult
    {
        Yes,
        No,
        Cancel,
    }

    public partial class App : Application
    {
        private App()
        {
        }

        /// <summary>
        /// Handler for the Startup event, which base.OnStartup raises, so it runs only when
        /// OnStartup got past the duplicate check.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow mw = new MainWindow();
            mw.Show();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            if (IsAppAlreadyRunning())
            {
                return;                
            }
            string lang = PlayoutHDMI.Properties.Settings.Default.Language;

            // With an empty setting, ru-RU gives Русский and any other culture gives English, and
            // the choice is stored back into the setting.
            if (String.IsNullOrEmpty(lang))
            {
                if (CultureInfo.CurrentCulture.Name == "ru-RU")
                    lang = "Русский";
                else
                    lang = "English";
                PlayoutHDMI.Properties.Settings.Default.Language = lang;
            }

            // A stored value that matches neither name leaves Resources.Culture unchanged.
            if (lang == "Русский")
            {
                PlayoutHDMI.Properties.Resources.Culture = new CultureInfo("ru-RU");
            }
            else if (lang == "English")
            {
                PlayoutHDMI.Properties.Resources.Culture = new CultureInfo("en-US");
            }

            base.OnStartup(e);
        }

        private static bool IsAppAlreadyRunning()
        {
            Process currentProcess = Process.GetCurrentProcess();
            // Matching is by process name only, excluding this process by Id; a match requests
            // Shutdown and returns true so OnStartup returns early.
            var isRunning = (from p in Process.GetProcessesByName(currentProcess.ProcessName)
                                        where p.Id != currentProcess.Id
                                        select p).Any();

            if (isRunning)
            {
                Current.Shutdown();
                return true;
            }
            return false;
        }
    }
}
