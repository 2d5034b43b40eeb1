/*
 * Shows a modal warning owned by a window and blocks until the warning is closed. Show returns
 * nothing, so every way of closing it ends the same. Clicking the image closes it, and pressing a
 * mouse button on the panel drags the window.
 */
#region Directives
using System.Windows;
using System.Windows.Input;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class MessageBoxWarning
    /// <summary>
    /// Shows a warning with an OK button.
    /// </summary>
    public partial class MessageBoxWarning : Window
    {
        #region Constructor
        public MessageBoxWarning()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Show
        public static void Show(Window Owner, string message)
        {
            MessageBoxWarning win = new MessageBoxWarning();
            // With Owner set, the dialog stays above that window while it is open.
            win.Owner = Owner;
            win.TextMessage.Text = message;
            win.ShowDialog();
        }
        #endregion Show

        #region Event Handling
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion Event Handling
    }
    #endregion Class MessageBoxWarning
}
