using System.Drawing;
using System.Windows.Forms;

namespace DSUtilities.Templates
{
    public class ThemedFormTemplate : Form
    {
        protected Label lblHeading = new Label { Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        protected Panel pnlControlArea = new Panel { Dock = DockStyle.Fill };
        protected Panel pnlCommandArea = new Panel { Dock = DockStyle.Bottom, Height = 45 };

        public ThemedFormTemplate()
        {
            pnlControlArea.Controls.Add(lblHeading);
            Controls.Add(pnlControlArea);
            Controls.Add(pnlCommandArea);
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
