#region Directives
using System.Windows;
using System.Windows.Input;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class AskCloseWindow
    /// <summary>
    /// Asks the user to confirm closing the program.
    /// </summary>
    public partial class AskCloseWindow : Window
    {
        #region Constructor
        public AskCloseWindow()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Show
        /// <summary>
        /// True when the user confirms closing.
        /// </summary>
        public static bool Show(Window Owner)
        {
            AskCloseWindow win = new AskCloseWindow();
            win.Owner = Owner;
            return win.ShowDialog() == true;
        }
        #endregion Show

        #region Event Handling
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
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
    #endregion Class AskCloseWindow
}
