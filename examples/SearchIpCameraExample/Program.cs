/*
 * Example host: shows the camera search dialog with a help topic for the range dialog. When the
 * dialog closes with OK, it prints the selected camera's fields to the console, credentials
 * included.
 */
using IpCameraSearcher;

namespace SearchIpCameraExample;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        var form = new SearchIpCameraForm { HelpFileLinkForSearchIpCameraRangeForm = "adding-ip-camera.htm#search-ip-range" };
        if (form.ShowDialog() == DialogResult.OK)
        {
            SearchedIpCameraInfo camera = form.SelectedCamera;
            Console.WriteLine($"{camera.BrandName} {camera.ModelName} {camera.IpAddress}:{camera.PortNumber} {camera.PortType} authentication required: {camera.IsAuthenticationRequired} {camera.UserName} {camera.Password}");
        }
    }
}
