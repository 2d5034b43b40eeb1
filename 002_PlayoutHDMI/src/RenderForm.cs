using System.Drawing;
using System.Windows.Forms;

namespace PlayoutHDMI {
    // The borderless black window that covers the output display. The video player draws into it.
    public class RenderForm : Form {
        public RenderForm() {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.Black;
            // Keeps the Location given instead of letting Windows place the window.
            StartPosition = FormStartPosition.Manual;
        }
    }
}
