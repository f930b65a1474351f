/*
 * Plain data carriers with no behavior. DataForAddCameraMethod is what the mapper returns for a
 * probed camera: every working model of one brand, with the port type as text.
 * SearchedIpCameraInfo describes the one chosen camera, with a single model and a typed port.
 */
using Cameras.Settings.CameraGroups;

namespace IpCameraSearcher;

public class DataForAddCameraMethod
{
    public string BrandName { get; set; }

    public string DisplayBrandName { get; set; }

    /// <summary>
    /// Names of all models that answered; the credential fields below describe the first of them.
    /// </summary>
    public IList<string> Models { get; set; }

    public string IpAddress { get; set; }

    public int Port { get; set; }

    public string PortType { get; set; }

    public bool IsAuthenticationRequired { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
}

public class SearchedIpCameraInfo
{
    public string BrandName { get; set; }

    public string ModelName { get; set; }

    public string IpAddress { get; set; }

    public int PortNumber { get; set; }

    public PortType PortType { get; set; }

    public bool IsAuthenticationRequired { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
}
