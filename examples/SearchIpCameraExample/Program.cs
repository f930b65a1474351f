using System;
using System.Windows.Forms;
using IpCameraSearcher;

namespace SearchIpCameraExample
{
    /// <summary>
    /// Shows the camera-search dialog as a host program does and prints the camera added.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var form = new SearchIpCameraForm { HelpFileLinkForSearchIpCameraRangeForm = "adding-ip-camera.htm#search-ip-range" };
            if (((ISearchIpCameraForm)form).ShowDialog() == DialogResult.OK)
            {
                SearchedIpCameraInfo camera = form.SelectedCamera;
                Console.WriteLine("{0} {1} {2}:{3} {4} authentication required: {5} user: {6} password: {7}", camera.BrandName, camera.ModelName, camera.IpAddress,
                                  camera.PortNumber, camera.PortType, camera.IsAuthenticationRequired, camera.UserName, camera.Password);
            }
        }
    }
}
