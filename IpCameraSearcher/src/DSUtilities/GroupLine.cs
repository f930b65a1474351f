/*
 * A label that paints a horizontal line across its vertical middle in LineColor. The base paint is
 * not called, so the label's Text is not drawn.
 */
using DSUtilities.Controls.Themes;

namespace DSUtilities.Controls;

public class GroupLine : Label
{
    public Color LineColor { get; set; }

    public string CustomXmlPath { get; set; }

    public ControlsTheme SelectedTheme { get; set; }

    protected override void OnPaint(PaintEventArgs e)
    {
        using (var pen = new Pen(LineColor))
        {
            e.Graphics.DrawLine(pen, 0, Height / 2, Width, Height / 2);
        }
    }
}
