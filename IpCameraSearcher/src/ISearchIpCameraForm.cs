/*
 * The view contract that SearchIpCameraFormLogic drives. It lets that logic run the search and the
 * selection through these members alone, apart from the WinForms form.
 */
namespace IpCameraSearcher;

public interface ISearchIpCameraForm
{
    int TotalCamerasFound { get; }

    bool IsAnyCameraSelected { get; }

    bool AddCameraButtonEnabled { get; set; }

    int SearchProgressPercent { get; set; }

    ProgressBarStyle ProgressBarStyle { get; set; }

    /// <summary>
    /// Remembers the last searched range, so the range dialog reopens with it.
    /// </summary>
    SearchIpRangeFormDefaultValues SearchIpRangeFormDefaultValues { get; set; }

    void ShowNetworkNotAvailableStatus();

    void ShowSearchingStartedStatus();

    void ShowRangeSearchCompletedStatus();

    void ShowUpnpSearchCompletedStatus();

    void ShowNoCameraFoundBannerMessage();

    void ShowNoCameraFoundBannerMessageLink();

    void SetAddCameraButtonAsAcceptButton();

    void SetCloseButtonAsAcceptButton();

    void ShowNetworkNotAvailableBannerMessage();

    void AddCamera(DataForAddCameraMethod data);

    void SelectFirstCamera();

    void ClearBannerMessage();

    DialogResult ShowDialog();
}
