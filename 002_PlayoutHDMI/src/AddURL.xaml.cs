/*
 * Modal dialog that collects a direct URL and an optional duration override for a new "URL"
 * playlist item. Show opens the window under its owner and blocks. Only when the OK handler has
 * validated the input and set DialogResult to true does Show build the item from the two stored
 * fields; otherwise it returns null. The checkbox shows or hides the duration picker.
 */
#region Directives
using System;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class AddURL
    /// <summary>
    /// Add a playlist item.
    /// </summary>
    public partial class AddURL : Window
    {
        #region Data members
        int _duration;
        string _directURL = string.Empty;
		#endregion Data members

		#region Constructor
		/// <summary>
		/// The constructor.
		/// </summary>
		public AddURL()
		{
			InitializeComponent();

			// Initialize controls.
			CheckBoxOverrideDuration.IsChecked = false;

			DateTime dt = DateTime.Now;
			// Defaults the override to one hour; only the time of day is read later.
			TimePickerDuration.Value = new DateTime(dt.Year, dt.Month, dt.Day, 1, 0, 0);

			// Draw focus on first text field.
			TextBoxDirectURL.Focus();

			EnableControls();

		}
		#endregion Constructor

		#region AddNew
		/// <summary>
        /// Add a playlist item.
        /// </summary>
        public static PlaylistItem Show(Window Owner)
        {
			AddURL win = new AddURL();
			win.Owner = Owner;
			if (win.ShowDialog() == true)
			{
				PlaylistItem item = new PlaylistItem("URL", win._directURL, win._duration);
				return item;
			}
			else
				return null;
		}
		#endregion AddNew

		#region Event Handling
		private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
			_directURL = TextBoxDirectURL.Text.Trim();
			// Setting no DialogResult keeps the dialog open so the user can correct the field.
			if (_directURL.Length == 0)
			{
				TextBoxDirectURL.Focus();
				return;
			}

			if (CheckBoxOverrideDuration.IsChecked == true)
			{
				// Calculate duration in tenth of seconds.
				DateTime dt  = TimePickerDuration.Value ?? DateTime.MinValue;
				// Converts the picked time to tenths of a second, e.g. 0:01:30 gives 90 * 10 =
				// 900; an empty picker gives 0 and is rejected.
				_duration    = (dt.Hour * 3600 + dt.Minute * 60 + dt.Second) * 10;
				if (_duration <= 0)
				{
					TimePickerDuration.Focus();
					return;
				}
			}
			else
			{
				// Zero marks that no override was chosen.
				_duration = 0;
			}

			DialogResult = true;
        }

		private void EnableControls()
		{
			TimePickerDuration.Visibility = (CheckBoxOverrideDuration.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
		}

		private void CheckBoxOverrideDuration_Click(object sender, RoutedEventArgs e)
		{
			EnableControls();
		}

		private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Closes with false, so Show returns null.
			DialogResult = false;
		}

		private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}
		#endregion Event Handling
	}
    #endregion Class AddURL
}
