/*
 * Base dialog layout: a heading inside a control panel that fills the form, and a 45-pixel command
 * panel along the bottom, for derived forms to fill.
 */
namespace DSUtilities.Templates;

public class ThemedFormTemplate : Form
{
    protected Label lblHeading = new Label();
    protected Panel pnlControlArea = new Panel { Dock = DockStyle.Fill };
    protected Panel pnlCommandArea = new Panel { Dock = DockStyle.Bottom, Height = 45 };

    public ThemedFormTemplate()
    {
        pnlControlArea.Controls.Add(lblHeading);
        Controls.Add(pnlControlArea);
        Controls.Add(pnlCommandArea);
    }

    // F1 from any control opens the form's help, under Mono too.
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData != Keys.F1)
        {
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // Returning true marks the key as handled, so F1 does not also reach the focused control.
        OnHelpRequested(new HelpEventArgs(MousePosition));
        return true;
    }
}
