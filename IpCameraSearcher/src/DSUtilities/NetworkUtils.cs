/*
 * Treats the network as available when the first IPv4 address found is not loopback.
 */
namespace DSUtilities.Net;

public class NetworkUtils
{
    public bool IsNetworkAvailable() => !IPAddress.IsLoopback(new NetworkUtilities().GetFirstOrDefaultIPAddress());
}
