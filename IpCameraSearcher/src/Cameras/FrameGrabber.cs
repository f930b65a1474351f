/*
 * Decides whether a camera model's snapshot URL works at a given address and port. The retriever
 * builds the URL from the model's path and makes a fresh tester. The tester issues an anonymous
 * GET and retries with the model's credentials only when the camera answers 401. A response counts
 * only if it is OK and carries an image content type.
 */
using Cameras.Settings.IPCameraModels;

namespace Cameras.FrameGrabber;

public class ImageUrlSourceFactory
{
    public static readonly ImageUrlSourceFactory Instance = new ImageUrlSourceFactory();

    public string CreateImageUrl(string ipAddress, int port, IPCameraModel model) => "http://" + ipAddress + ":" + port + model.ImageUrl;
}

public class ImageUrlTesterFactory
{
    public ImageUrlTester CreateImageUrlTester() => new ImageUrlTester();
}

public class WorkingImageUrl
{
    public bool IsAuthenticationRequired { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
}

public class ImageUrlTester
{
    public WorkingImageUrl Test(string imageUrl, string userName, string password)
    {
        HttpStatusCode status = Get(imageUrl, null);
        if (status == HttpStatusCode.Unauthorized)
        {
            bool accepted = Get(imageUrl, new NetworkCredential(userName, password)) == HttpStatusCode.OK;
            // An auth-required result comes back even when the credentials are refused; in that
            // case the user name and password are null.
            return new WorkingImageUrl { IsAuthenticationRequired = true, UserName = accepted ? userName : null, Password = accepted ? password : null };
        }

        // Null means the URL served no image at all, with or without credentials.
        return status == HttpStatusCode.OK ? new WorkingImageUrl() : null;
    }

    private static HttpStatusCode Get(string imageUrl, ICredentials credentials)
    {
        HttpWebRequest request = WebRequest.CreateHttp(imageUrl);
        request.Credentials = credentials;
        request.Timeout = 3000;
        try
        {
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // A non-image body, such as an HTML page, is reported as UnsupportedMediaType, so
                // it never counts as OK.
                return response.ContentType.StartsWith("image/") ? response.StatusCode : HttpStatusCode.UnsupportedMediaType;
            }
        }
        catch (WebException e)
        {
            // Error statuses such as 401 arrive as a WebException that carries a response;
            // timeouts and refused connections carry none and map to ServiceUnavailable.
            return (e.Response as HttpWebResponse)?.StatusCode ?? HttpStatusCode.ServiceUnavailable;
        }
    }
}

public class WorkingImageUrlRetriever
{
    private readonly ImageUrlSourceFactory _imageUrlSourceFactory;
    private readonly ImageUrlTesterFactory _imageUrlTesterFactory;

    public WorkingImageUrlRetriever(ImageUrlSourceFactory imageUrlSourceFactory, ImageUrlTesterFactory imageUrlTesterFactory)
    {
        _imageUrlSourceFactory = imageUrlSourceFactory;
        _imageUrlTesterFactory = imageUrlTesterFactory;
    }

    public WorkingImageUrl GetWorkingImageUrl(string ipAddress, int port, IPCameraModel model) =>
        _imageUrlTesterFactory.CreateImageUrlTester().Test(_imageUrlSourceFactory.CreateImageUrl(ipAddress, port, model), model.UserName, model.Password);
}
