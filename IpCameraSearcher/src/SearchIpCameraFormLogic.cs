/*
 * Coordinates the camera search dialog. It starts a UPnP search, and optionally a range search
 * chosen in a dialog, turns each hit into a supported camera, and updates the view through
 * ISearchIpCameraForm. Searchers raise their events on background threads, and hits are mapped
 * there. Every view change that results is posted to the synchronization context captured in Load,
 * so Load must run on the UI thread before either search starts. A set of address:port keys
 * ensures a camera reported twice, by both searches or by repeated range searches, is listed once.
 */
using DSUtilities.Net;
using IpCameraSearcher.RangeSearcher;
using IpCameraSearcher.UpnpSearcher;

namespace IpCameraSearcher;

public class SearchIpCameraFormLogic
{
    private readonly ISearchIpCameraForm _form;
    private readonly SearchIpRangeForm _searchIpRangeForm;
    private readonly UpnpCameraSearcher _upnpCameraSearcher;
    private readonly ISupportedCameraMapper _supportedCameraMapper;
    private readonly IPCameraSearcher _ipCameraSearcher;
    private readonly NetworkUtils _networkUtils;
    private readonly HashSet<string> _listedCameras = new HashSet<string>();
    private SynchronizationContext _synchronizationContext;

    public SearchIpCameraFormLogic(ISearchIpCameraForm form, SearchIpRangeForm searchIpRangeForm, UpnpCameraSearcher upnpCameraSearcher,
                                   ISupportedCameraMapper supportedCameraMapper, IPCameraSearcher ipCameraSearcher, NetworkUtils networkUtils)
    {
        _form = form;
        _searchIpRangeForm = searchIpRangeForm;
        _upnpCameraSearcher = upnpCameraSearcher;
        _supportedCameraMapper = supportedCameraMapper;
        _ipCameraSearcher = ipCameraSearcher;
        _networkUtils = networkUtils;
    }

    public void Load()
    {
        _synchronizationContext = SynchronizationContext.Current;
        // No camera is selected yet, so Add Camera starts disabled.
        _form.AddCameraButtonEnabled = false;
        _upnpCameraSearcher.DeviceFound += (sender, device) => CameraFound(device.IpAddress, device.Port, device.Manufacturer);
        _upnpCameraSearcher.SearchCompleted += (sender, e) => Post(UpnpSearchCompleted);
        // Range hits carry no manufacturer, so the mapper tries every brand.
        _ipCameraSearcher.CameraFound += (sender, endPoint) => CameraFound(endPoint.Address.ToString(), endPoint.Port, null);
        _ipCameraSearcher.ProgressChanged += (sender, percent) => _form.SearchProgressPercent = percent;
        _ipCameraSearcher.SearchCompleted += (sender, e) => Post(RangeSearchCompleted);
    }

    public void StartUpnpCameraSearch()
    {
        // A machine whose only IPv4 address is loopback gets the no-network status and banner, and
        // no search starts.
        if (!_networkUtils.IsNetworkAvailable())
        {
            _form.ShowNetworkNotAvailableStatus();
            _form.ShowNetworkNotAvailableBannerMessage();
            return;
        }

        _form.ShowSearchingStartedStatus();
        // A UPnP search has no measurable progress, so the progress bar shows a marquee until the
        // search completes.
        _form.ProgressBarStyle = ProgressBarStyle.Marquee;
        _upnpCameraSearcher.StartSearch();
    }

    public void ShowSearchIpRangeForm(IWin32Window owner)
    {
        if (_form.SearchIpRangeFormDefaultValues != null)
        {
            // Reopening the dialog shows the range searched before, instead of the local-network
            // default.
            _searchIpRangeForm.SearchIpRangeFormDefaultValues = _form.SearchIpRangeFormDefaultValues;
        }

        if (_searchIpRangeForm.ShowDialog(owner) != DialogResult.OK)
        {
            return;
        }

        SearchIpRangeFormDefaultValues range = _searchIpRangeForm.SearchIpRangeFormDefaultValues;
        _form.SearchIpRangeFormDefaultValues = range;
        // Stopping UPnP first suppresses its completion, so its status cannot overwrite the range
        // search status.
        _upnpCameraSearcher.StopSearch();
        _form.ShowSearchingStartedStatus();
        _form.ProgressBarStyle = ProgressBarStyle.Blocks;
        _form.SearchProgressPercent = 0;
        _ipCameraSearcher.StartSearch(range.StartIpAddress, range.EndIpAddress);
    }

    public void SelectedCameraChanged()
    {
        _form.AddCameraButtonEnabled = _form.IsAnyCameraSelected;
        if (_form.IsAnyCameraSelected)
        {
            // With a camera selected, Enter adds it; otherwise Enter closes the form.
            _form.SetAddCameraButtonAsAcceptButton();
        }
        else
        {
            _form.SetCloseButtonAsAcceptButton();
        }
    }

    public void FormClosing()
    {
        // Stopping both searchers ends their loops and suppresses their completion events.
        _upnpCameraSearcher.StopSearch();
        _ipCameraSearcher.StopSearch();
    }

    private void CameraFound(string ipAddress, int port, string manufacturer)
    {
        // Runs on a searcher thread and may block on HTTP probes; only the result is posted to the
        // UI.
        DataForAddCameraMethod camera = _supportedCameraMapper.GetSupportedCamera(ipAddress, port, manufacturer);
        if (camera != null)
        {
            Post(() => AddCamera(camera));
        }
    }

    private void AddCamera(DataForAddCameraMethod camera)
    {
        // HashSet.Add returns false for a known key, so a duplicate stops here before it touches
        // the view.
        if (!_listedCameras.Add(camera.IpAddress + ":" + camera.Port))
        {
            return;
        }

        _form.ClearBannerMessage();
        _form.AddCamera(camera);
        if (!_form.IsAnyCameraSelected)
        {
            // Selects the first listed camera when nothing is selected yet.
            _form.SelectFirstCamera();
        }
    }

    private void UpnpSearchCompleted()
    {
        // Switches the progress bar from marquee back to blocks once UPnP finishes.
        _form.ProgressBarStyle = ProgressBarStyle.Blocks;
        _form.ShowUpnpSearchCompletedStatus();
        if (_form.TotalCamerasFound == 0)
        {
            // With nothing found, the banner variant that carries a link is shown.
            _form.ShowNoCameraFoundBannerMessageLink();
        }
    }

    private void RangeSearchCompleted()
    {
        _form.ShowRangeSearchCompletedStatus();
        if (_form.TotalCamerasFound == 0)
        {
            // After a range search, only the plain banner without a link is shown.
            _form.ShowNoCameraFoundBannerMessage();
        }
    }

    /// <summary>
    /// Needs the context captured in Load; before Load, the field is null and posting fails.
    /// </summary>
    private void Post(Action action) => _synchronizationContext.Post(state => action(), null);
}
