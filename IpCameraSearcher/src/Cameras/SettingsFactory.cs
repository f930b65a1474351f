/*
 * Creates the XML model reader for a file name inside a folder, combining the two into one path.
 */
using Cameras.Settings.IPCameraModels;

namespace Cameras.Settings;

public class SettingsFactory
{
    public static readonly SettingsFactory Instance = new SettingsFactory();

    public ICameraModelReader CreateIPCameraModelReader(string fileName, string folder) => new XmlCameraModelReader(Path.Combine(folder, fileName));
}
