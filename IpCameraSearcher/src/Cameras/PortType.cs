/*
 * Kinds of camera port; the mapper reports only Http, and as text.
 */
namespace Cameras.Settings.CameraGroups;

public enum PortType
{
    Http,
    RTSP
}
