/*
 * Shared helpers: a native SendMessage import with progress bar states, the camera settings folder
 * path, opening help topics, and finding the machine's first IPv4 address.
 */
using System.Configuration;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace DSUtilities;

public static class NativeMethods
{
    public enum ProgressBarStateEnum
    {
        Normal = 1,
        Error = 2,
        Paused = 3
    }

    [DllImport("user32.dll")]
    public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
}

public static class StringConstants
{
    /// <summary>
    /// A folder named CameraSettings inside the application's base directory.
    /// </summary>
    public static readonly string CameraSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CameraSettings");
}

public class ProductServices
{
    public static readonly ProductServices Instance = new ProductServices();

    public void ShowHelpGuide(string topic)
    {
        // A configured HelpGuideUrl wins; otherwise a file URI to the Help folder under the base
        // directory is used. The topic is appended directly, so it may carry an anchor after the
        // page name.
        string url = (ConfigurationManager.AppSettings["HelpGuideUrl"] ?? new Uri(AppDomain.CurrentDomain.BaseDirectory + "Help/").AbsoluteUri) + topic;

        // Mono opens no URL through the shell.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            // Quoting keeps an anchor or spaces in the URL together as one argument.
            Process.Start("xdg-open", "\"" + url + "\"");
        }
        else
        {
            Process.Start(url);
        }
    }
}

public class NetworkUtilities
{
    /// <summary>
    /// Only interfaces that are up and not loopback count, and only their IPv4 unicast addresses.
    /// With none, Loopback is returned instead of null, which NetworkUtils reads as no network.
    /// </summary>
    public IPAddress GetFirstOrDefaultIPAddress() =>
        NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
}
