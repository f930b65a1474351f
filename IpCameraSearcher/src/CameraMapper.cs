/*
 * Turns an address found by a search into a supported-camera record by probing the image URL of
 * each known model. Brands are read once from the model reader and cached. For each brand that
 * matches the manufacturer, every model is probed, and the first brand with at least one answering
 * model wins.
 */
using Cameras.FrameGrabber;
using Cameras.Settings.IPCameraModels;

namespace IpCameraSearcher;

public interface ISupportedCameraMapper
{
    DataForAddCameraMethod GetSupportedCamera(string ipAddress, int port, string manufacturer);
}

public class CameraMapper : ISupportedCameraMapper
{
    private readonly ICameraModelReader _cameraModelReader;
    private readonly WorkingImageUrlRetriever _workingImageUrlRetriever;
    private IList<IPCameraBrand> _brands;

    public CameraMapper(ICameraModelReader cameraModelReader, WorkingImageUrlRetriever workingImageUrlRetriever)
    {
        _cameraModelReader = cameraModelReader;
        _workingImageUrlRetriever = workingImageUrlRetriever;
    }

    public DataForAddCameraMethod GetSupportedCamera(string ipAddress, int port, string manufacturer)
    {
        // A null manufacturer makes the comparison null, which differs from -1, so every brand is
        // tried; range-search hits arrive this way. Otherwise the brand name must occur in the
        // manufacturer text, ignoring case.
        foreach (IPCameraBrand brand in (_brands ??= _cameraModelReader.ReadBrands()).Where(b => manufacturer?.IndexOf(b.Name, StringComparison.OrdinalIgnoreCase) != -1))
        {
            // Each probe is a blocking HTTP round trip; the callers in this code invoke this from
            // search threads.
            var working = brand.Models.Select(model => new { model.Name, Url = _workingImageUrlRetriever.GetWorkingImageUrl(ipAddress, port, model) }).Where(model => model.Url != null).ToList();
            if (working.Count > 0)
            {
                return new DataForAddCameraMethod
                {
                    BrandName = brand.Name,
                    DisplayBrandName = brand.DisplayName,
                    Models = working.Select(model => model.Name).ToList(),
                    IpAddress = ipAddress,
                    Port = port,
                    PortType = "Http",
                    IsAuthenticationRequired = working[0].Url.IsAuthenticationRequired,
                    UserName = working[0].Url.UserName,
                    Password = working[0].Url.Password
                };
            }
        }

        // No brand had an answering model, so the address is not treated as a supported camera.
        return null;
    }
}
