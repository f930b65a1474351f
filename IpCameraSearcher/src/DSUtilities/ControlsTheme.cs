/*
 * Theme choices for themed controls; only Normal is defined.
 */
namespace DSUtilities.Controls.Themes;

public enum ControlsTheme
{
    Normal
}
