#region Directives
using System.Windows;
#endregion Directives

namespace PlayoutHDMI
{
    #region Class AskCloseWindow
    /// <summary>
    /// Asks the user to confirm closing the program.
    /// </summary>
    public static class AskCloseWindow
    {
        #region Show
        /// <summary>
        /// True when the user confirms closing. The question window is centred on the owner, and
        /// Enter cancels.
        /// </summary>
        public static bool Show(Window Owner)
        {
            MessageBoxQuestion win = new MessageBoxQuestion();
            win.Owner = Owner;
            win.TextMessage.Text = PlayoutHDMI.Properties.Resources.String_Closeprogram;
            win.ButtonCancel.IsDefault = true;
            return win.ShowDialog() == true;
        }
        #endregion Show
    }
    #endregion Class AskCloseWindow
}
