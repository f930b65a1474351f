/*
 * Finds devices with SSDP. One M-SEARCH datagram goes to the search address, and for each reply
 * the device description named in its LOCATION header is fetched. Each description is reported as
 * a UpnpDevice with host, port and manufacturer. The search runs on a background thread for at
 * most four seconds and can be stopped through a volatile flag that the UI thread sets.
 */
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IpCameraSearcher.UpnpSearcher;

public class Factory
{
    public static readonly Factory Instance = new Factory();

    /// <summary>
    /// The search address can be overridden in app settings, given as host:port.
    /// </summary>
    public UpnpCameraSearcher CreateUpnpCameraSearcher() => new UpnpCameraSearcher(ConfigurationManager.AppSettings["UpnpSearchAddress"] ?? "239.255.255.250:1900");
}

public class UpnpDevice
{
    public string IpAddress { get; set; }

    public int Port { get; set; }

    public string Manufacturer { get; set; }
}

public class UpnpCameraSearcher
{
    private readonly string _searchAddress;
    private volatile bool _stopped;

    public UpnpCameraSearcher(string searchAddress)
    {
        _searchAddress = searchAddress;
    }

    public event EventHandler<UpnpDevice> DeviceFound;

    public event EventHandler SearchCompleted;

    public void StartSearch()
    {
        _stopped = false;
        // A background thread does not keep the process alive if the form closes mid-search.
        new Thread(Search) { IsBackground = true }.Start();
    }

    public void StopSearch() => _stopped = true;

    private void Search()
    {
        DateTime end = DateTime.Now.AddSeconds(4);
        // Port 0 picks any free local port; the half-second receive timeout lets the loop recheck
        // the stop flag and the deadline.
        using (var udpClient = new UdpClient(0) { Client = { ReceiveTimeout = 500 } })
        {
            string[] address = _searchAddress.Split(':');
            byte[] request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + _searchAddress + "\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: upnp:rootdevice\r\n\r\n");
            // The address must be host:port; otherwise parsing the port throws.
            udpClient.Send(request, request.Length, address[0], int.Parse(address[1]));
            while (!_stopped && DateTime.Now < end)
            {
                // Receive timeouts raise SocketException; those, unreachable descriptions and bad
                // XML are all skipped, so the loop keeps listening.
                try
                {
                    var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    // Multiline lets ^ match a header at the start of any line of the reply.
                    Match location = Regex.Match(Encoding.ASCII.GetString(udpClient.Receive(ref remoteEndPoint)), @"^LOCATION:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    if (location.Success)
                    {
                        ReadDescription(new Uri(location.Groups[1].Value));
                    }
                }
                catch (Exception e) when (e is SocketException || e is WebException || e is System.Xml.XmlException)
                {
                }
            }
        }

        // A stopped search does not raise SearchCompleted.
        if (!_stopped)
        {
            SearchCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    private void ReadDescription(Uri location)
    {
        XElement description = XElement.Load(location.AbsoluteUri);
        // Lookups use the root element's namespace, so descriptions whose elements carry a
        // namespace still match.
        XNamespace device = description.Name.Namespace;
        // A missing presentationURL falls back to the empty string, which resolves to the LOCATION
        // URL itself, so host and port then come from there. A relative presentationURL is
        // resolved against LOCATION.
        var camera = new Uri(location, (string)description.Descendants(device + "presentationURL").FirstOrDefault() ?? "");
        // Manufacturer is null when absent, which later makes the mapper try every brand.
        DeviceFound?.Invoke(this, new UpnpDevice { IpAddress = camera.Host, Port = camera.Port, Manufacturer = (string)description.Descendants(device + "manufacturer").FirstOrDefault() });
    }
}
