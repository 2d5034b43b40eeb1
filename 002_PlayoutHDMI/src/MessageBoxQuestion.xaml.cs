#region Directives
using System.Windows;
using System.Windows.Input;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class MessageBoxQuestion
    /// <summary>
    /// Asks the user to confirm with OK or Cancel.
    /// </summary>
    public partial class MessageBoxQuestion : Window
    {
        #region Constructor
        public MessageBoxQuestion()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Show
        /// <summary>
        /// Shows the question with its top left corner at a point on the screen. Returns OK when
        /// confirmed, Cancel otherwise. With isDefaultOK, Enter confirms; else Enter cancels.
        /// </summary>
        public static MessageBoxResult Show(Window Owner, string message, bool isDefaultOK, Point screenPoint)
        {
            MessageBoxQuestion win = new MessageBoxQuestion();
            win.Owner = Owner;
            win.TextMessage.Text = message;
            win.ButtonOK.IsDefault = isDefaultOK;
            win.ButtonCancel.IsDefault = !isDefaultOK;

            // The point is in screen pixels, the window position in device independent units.
            Point position = PresentationSource.FromVisual(Owner).CompositionTarget.TransformFromDevice.Transform(screenPoint);
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Left = position.X;
            win.Top = position.Y;

            return (win.ShowDialog() == true) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
        #endregion Show

        #region Event Handling
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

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
    #endregion Class MessageBoxQuestion
}
