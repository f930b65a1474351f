namespace DSUtilities.Net;

public class NetworkUtils
{
    public bool IsNetworkAvailable() => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
}
