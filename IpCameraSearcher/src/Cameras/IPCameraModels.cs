/*
 * Describes the camera brands and models known to the searcher and loads them from an XML file.
 * Each Brand element under the root becomes a brand with its Model children; the mapper reads this
 * list once through ICameraModelReader.
 */
using System.Xml.Linq;

namespace Cameras.Settings.IPCameraModels;

public interface ICameraModelReader
{
    IList<IPCameraBrand> ReadBrands();
}

public class IPCameraBrand
{
    public string Name { get; set; }

    public string DisplayName { get; set; }

    public IList<IPCameraModel> Models { get; set; }
}

public class IPCameraModel
{
    public string Name { get; set; }

    public string ImageUrl { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
}

public class XmlCameraModelReader : ICameraModelReader
{
    private readonly string _path;

    public XmlCameraModelReader(string path)
    {
        _path = path;
    }

    /// <summary>
    /// The file is read on every call. A missing attribute becomes null through the explicit string
    /// cast, and a missing file or malformed XML throws.
    /// </summary>
    public IList<IPCameraBrand> ReadBrands() => XDocument.Load(_path).Root.Elements("Brand").Select(brand => new IPCameraBrand
    {
        Name = (string)brand.Attribute("Name"),
        DisplayName = (string)brand.Attribute("DisplayName"),
        Models = brand.Elements("Model").Select(model => new IPCameraModel
        {
            Name = (string)model.Attribute("Name"),
            ImageUrl = (string)model.Attribute("ImageUrl"),
            UserName = (string)model.Attribute("UserName"),
            Password = (string)model.Attribute("Password")
        }).ToList()
    }).ToList();
}
