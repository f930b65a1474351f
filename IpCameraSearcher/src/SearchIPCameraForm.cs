/*
 * A camera-search dialog acts as the view for SearchIpCameraFormLogic, which the constructor
 * builds from this form, a range-search dialog, a UPnP searcher, a camera mapper, a range searcher
 * and network utilities. The logic drives the dialog through the ISearchIpCameraForm members:
 * status text, banners, progress, accept button and AddCamera. On Load, the logic's Load runs
 * first and then a UPnP search starts. A range search opens from the button, the status link or
 * the banner link. Each found camera becomes a list row whose Tag keeps its
 * DataForAddCameraMethod, and SelectedCamera rebuilds the result from that Tag after Add Camera
 * closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Cameras.FrameGrabber;
using Cameras.Settings;
using Cameras.Settings.CameraGroups;
using Cameras.Settings.IPCameraModels;
using DSUtilities;
using DSUtilities.Net;
using DSUtilities.Templates;
using IpCameraSearcher.RangeSearcher;
using IpCameraSearcher.StringResource;
using IpCameraSearcher.UpnpSearcher;
using SMPCustomControls;
using SMPCustomControls.DSListViewProvider;

namespace IpCameraSearcher
{
    public class SearchIpCameraForm : ThemedFormTemplate, ISearchIpCameraForm
    {
        /// <summary>
        /// Message number that ProgressBarState sends with SendMessage to the progress bar's native
        /// handle, passing the state value as wParam and zero as lParam.
        /// </summary>
        private const int PbmSetState = 1040;

        private readonly SearchIpCameraFormLogic _searchIpCameraFormLogic;

        private string _helpFileLinkForSearchIPCameraRangeForm;

        /// <summary>
        /// Static, so every instance shares it; each constructor call replaces it through
        /// CreateSearchIPCameraRangeForm.
        /// </summary>
        private static SearchIpRangeForm _searchIPRangeForm;

        /// <summary>
        /// A zero-length link area, so status messages that use it show no clickable part.
        /// </summary>
        private readonly LinkArea _noLinkArea = new LinkArea(0, 0);

        private IContainer components;

        public string HelpFileLink { get; set; }


        /// <summary>
        /// The setter forwards the value to the shared range form, which the constructor has
        /// already created.
        /// </summary>
        public string HelpFileLinkForSearchIpCameraRangeForm
          {
              get { return _helpFileLinkForSearchIPCameraRangeForm; }
              set
              {
                  _helpFileLinkForSearchIPCameraRangeForm = value;
                  _searchIPRangeForm.HelpFileLink = _helpFileLinkForSearchIPCameraRangeForm;
              }
          }

        /// <summary>
        /// Reads SelectedItems[0], so it throws when no row is selected; check IsAnyCameraSelected
        /// first.
        /// </summary>
        public SearchedIpCameraInfo SelectedCamera
        {
            get
            {
                return GetSearchedIpCameraInfo(GetSelectedCamera());
            }
        }

        public int TotalCamerasFound
        {
            get
            {
                return lvwSearchIPCameras.Items.Count;
            }
        }

        public bool IsAnyCameraSelected
        {
            get
            {
                return lvwSearchIPCameras.SelectedItems.Count > 0;
            }
        }

        public bool AddCameraButtonEnabled
        {
            get
            {
                return btnAddCamera.Enabled;
            }
            set
            {
                btnAddCamera.Enabled = value;
            }
        }

        public int SearchProgressPercent
        {
            get
            {
                return pbrSearchProgress.Value;
            }
            set
            {
                // Searches may report from other threads; BeginInvoke queues the write on the UI
                // thread and returns at once. The value must lie within the bar's Minimum and
                // Maximum, or the ProgressBar setter throws.
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => { pbrSearchProgress.Value = value; }));
                    return;
                }

                pbrSearchProgress.Value = value;
            }
        }

        public ProgressBarStyle ProgressBarStyle
        {
            get
            {
                return pbrSearchProgress.Style;
            }
            set
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => { pbrSearchProgress.Style = value; }));
                    return;
                }

                pbrSearchProgress.Style = value;
            }
        }

        /// <summary>
        /// Write-only: the enum's integer value goes straight into wParam. Reading Handle creates
        /// the native window if it does not exist yet.
        /// </summary>
        public NativeMethods.ProgressBarStateEnum ProgressBarState
        {
            set
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => { NativeMethods.SendMessage(pbrSearchProgress.Handle, PbmSetState, (IntPtr)(int)value, IntPtr.Zero); }));
                    return;
                }
                NativeMethods.SendMessage(pbrSearchProgress.Handle, PbmSetState, (IntPtr)(int)value, IntPtr.Zero);
            }
        }

        public SearchIpRangeFormDefaultValues SearchIpRangeFormDefaultValues
        {
            get;
            set;
        }

        public SearchIpCameraForm()
        {
            InitializeComponent();

            // InitializeComponent must run first, because the logic receives this form with its
            // controls already built. Creating the range form here also sets the static field. The
            // range searcher is created with a null argument.
            _searchIpCameraFormLogic = new SearchIpCameraFormLogic(this,
                                                            CreateSearchIPCameraRangeForm(),
                                                            UpnpSearcher.Factory.Instance.CreateUpnpCameraSearcher(),
                                                            CreateSupportedCameraMapper(),
                                                            RangeSearcher.Factory.Instance.CreateIPCameraSearcher(null),
                                                            CreateNetworkUtils());

            HelpFileLink = "adding-ip-camera.htm#search-ip-cameras";
        }

        public void ShowNetworkNotAvailableStatus()
        {
            // Shows the cancelled-search text in red, with no link.
            ShowStatusMessage(Strings.SearchStatus_SearchCancelled, Color.Red, _noLinkArea);
        }

        public void ShowSearchingStartedStatus()
        {
            ShowStatusMessage(Strings.SearchStatus_Searching, Color.Blue, _noLinkArea);
        }

        public void ShowRangeSearchCompletedStatus()
        {
            ShowStatusMessage(Strings.SearchStatus_SearchCompleted, Color.Green, _noLinkArea);
        }

        public void ShowUpnpSearchCompletedStatus()
        {
            // Only the link text inside the message is clickable. For "Done. Scan full network"
            // with link text "Scan full network", GetLinkArea gives Start 6 and Length 17. A click
            // goes to lnklblScanFullNetwork_LinkClicked, which opens the range form.
            ShowStatusMessage(Strings.Upnp_Search_Completed_Status, Color.Green, GetLinkArea(Strings.Upnp_Search_Completed_Status, Strings.Scan_Full_Network_LinkText));
        }

        public void ShowNoCameraFoundBannerMessage()
        {
            lvwSearchIPCameras.BannerMessageWithLink = new BannerMessageWithLink(Strings.NoIPCameraFound, string.Empty);
        }

        public void ShowNoCameraFoundBannerMessageLink()
        {
            // The format's {0} becomes a line break. Clicking the banner's link is wired to the
            // same handler as the status link.
            lvwSearchIPCameras.BannerMessageWithLink = new BannerMessageWithLink(
                string.Format(Strings.SearchIpCameraForm_NoCameraFoundBannerMessage, Environment.NewLine),
                Strings.ScanFullNetwork);
        }

        /// <summary>
        /// Enter then adds the camera; SetCloseButtonAsAcceptButton makes Enter close the dialog
        /// instead.
        /// </summary>
        public void SetAddCameraButtonAsAcceptButton()
        {
            AcceptButton = btnAddCamera;
        }

        public void SetCloseButtonAsAcceptButton()
        {
            AcceptButton = btnClose;
        }

        public void ShowNetworkNotAvailableBannerMessage()
        {
            lvwSearchIPCameras.BannerMessageWithLink = new BannerMessageWithLink(Strings.BannerText_NetworkNotAvailable + Environment.NewLine + Strings.BannerText_CheckConnection, string.Empty);
        }

        public void AddCamera(DataForAddCameraMethod data)
        {
            // Columns follow the header order: brand, model (first model shown, all models kept in
            // the sub-item), address, then "PortType: Port", for example "Http: 80".
            // FirstOrDefault gives null for an empty model list.
            var listViewItem = new ListViewItem(data.DisplayBrandName);

            listViewItem.SubItems.Add(
                new ListViewSubItemEx(data.Models.FirstOrDefault(),
                                      new System.Collections.ObjectModel.Collection<string>(data.Models.ToList())));

            listViewItem.SubItems.Add(data.IpAddress.ToString(CultureInfo.InvariantCulture));

            listViewItem.SubItems.Add(String.Format("{0}: {1}", data.PortType, data.Port.ToString(CultureInfo.InvariantCulture)));

            // The Tag is where GetSelectedCamera later reads the row's data back.
            listViewItem.Tag = data;

            lvwSearchIPCameras.Items.Add(listViewItem);
        }

        public void SelectFirstCamera()
        {
            // Throws when the list is empty, so callers must first have added at least one camera.
            lvwSearchIPCameras.Items[0].Selected = true;
        }

        public void ClearBannerMessage()
        {
            lvwSearchIPCameras.BannerMessageWithLink = BannerMessageWithLink.Empty;
        }

        private void ShowStatusMessage(String statusMessage, Color foreColor, LinkArea linkArea)
        {
            if (InvokeRequired)
            {
                // Re-enters on the UI thread, where InvokeRequired is false, so the second call
                // sets the label directly.
                BeginInvoke(new Action(() => ShowStatusMessage(statusMessage, foreColor, linkArea)));
                return;
            }

            lnklblSearchStatus.Text = statusMessage;
            lnklblSearchStatus.ForeColor = foreColor;
            lnklblSearchStatus.LinkArea = linkArea;
        }

        private void SearchIPCameraForm_Load(object sender, EventArgs e)
        {
            // Load runs before the UPnP search starts.
            _searchIpCameraFormLogic.Load();

            _searchIpCameraFormLogic.StartUpnpCameraSearch();
        }

        private void SearchIPCameraForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ShowHelp();
        }

        private void lvwSearchIPCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
            _searchIpCameraFormLogic.SelectedCameraChanged();
        }

        private void btnSearchIpRange_Click(object sender, EventArgs e)
        {
            ShowSearchIpRangeForm();
        }

        private void lnklblScanFullNetwork_LinkClicked(object sender, LinkLabelLinkClickedEventArgs linkLabelLinkClickedEventArgs)
        {
            ShowSearchIpRangeForm();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void btnAddCamera_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog, which raises FormClosing and so
            // notifies the logic.
            DialogResult = DialogResult.OK;
        }

        private static ISupportedCameraMapper CreateSupportedCameraMapper()
        {
            ICameraModelReader supportedCameraModelsReader = SettingsFactory.Instance.CreateIPCameraModelReader(
              "CameraBrandAndModels.xml",
              StringConstants.CameraSettingsPath);

            var imageUrlMapper = new WorkingImageUrlRetriever(ImageUrlSourceFactory.Instance, new ImageUrlTesterFactory());

            return new CameraMapper(supportedCameraModelsReader, imageUrlMapper);
        }

        private LinkArea GetLinkArea(String upnpSearchCompletedStatus, String linkText)
        {
            return new LinkArea
            {
                Start = upnpSearchCompletedStatus.IndexOf(linkText, StringComparison.Ordinal),
                Length = linkText.Length,
            };
        }

        /// <summary>
        /// ModelName comes from the model cell's displayed text, not from the Tag. PortType maps
        /// only an exact, case-sensitive "Http" to Http; any other value, "http" included, becomes
        /// RTSP.
        /// </summary>
        private SearchedIpCameraInfo GetSearchedIpCameraInfo(DataForAddCameraMethod selectedCamera)
        {
            return new SearchedIpCameraInfo
              {
                  BrandName = selectedCamera.BrandName,
                  ModelName = GetSelectedModelName(),
                  IpAddress = selectedCamera.IpAddress,
                  PortNumber = selectedCamera.Port,
                  PortType = selectedCamera.PortType.Equals("Http") ? PortType.Http : PortType.RTSP,
                  IsAuthenticationRequired = selectedCamera.IsAuthenticationRequired,
                  UserName = selectedCamera.UserName,
                  Password = selectedCamera.Password
              };
        }

        private static SearchIpRangeForm CreateSearchIPCameraRangeForm()
        {
            // Seeds the range form with the address returned by GetFirstOrDefaultIPAddress and
            // stores it in the shared static field.
            _searchIPRangeForm = new SearchIpRangeForm(new NetworkUtilities().GetFirstOrDefaultIPAddress());
            return _searchIPRangeForm;
        }

        private void ShowSearchIpRangeForm()
        {
            _searchIpCameraFormLogic.ShowSearchIpRangeForm(this);

            // Returns focus to the list after the range search dialog returns.
            lvwSearchIPCameras.Focus();
        }

        private DataForAddCameraMethod GetSelectedCamera()
        {
            return (DataForAddCameraMethod)lvwSearchIPCameras.SelectedItems[0].Tag;
        }

        private static NetworkUtils CreateNetworkUtils()
        {
            return new NetworkUtils();
        }

        private string GetSelectedModelName()
        {
            // Index 1 is the model column, matching the order in AddCamera.
            return lvwSearchIPCameras.SelectedItems[0].SubItems[1].Text;
        }

        private void ShowHelp()
        {
            ProductServices.Instance.ShowHelpGuide(HelpFileLink);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// lblHeading, pnlCommandArea and pnlControlArea are not created here; they come from
        /// ThemedFormTemplate. The list allows one selection at a time, so SelectedItems[0] is the
        /// only selected row. btnClose starts as both AcceptButton and CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager
              resources = new ComponentResourceManager(typeof(SearchIpCameraForm));
            lblSearchResult = new Label();
            grplneSearchResult = new DSUtilities.Controls.GroupLine();
            lnklblSearchStatus = new LinkLabel();
            btnHelp = new Button();
            btnAddCamera = new Button();
            btnClose = new Button();
            btnSearchIpRange = new Button();
            pbrSearchProgress = new ProgressBar();
            lvwSearchIPCameras = new ListViewEx();
            lvwclmCameraBrand = new ColumnHeader();
            lvwclmCameraModel = new ColumnHeader();
            lvwclmIPAddress = new ColumnHeader();
            lvwclmPort = new ColumnHeader();
            pnlCommandArea.SuspendLayout();
            pnlControlArea.SuspendLayout();
            SuspendLayout();
            resources.ApplyResources(lblHeading, "lblHeading");
            lblHeading.ImageKey = string.Empty;
            resources.ApplyResources(pnlCommandArea, "pnlCommandArea");
            pnlCommandArea.Controls.Add(btnHelp);
            pnlCommandArea.Controls.Add(btnAddCamera);
            pnlCommandArea.Controls.Add(btnClose);
            resources.ApplyResources(pnlControlArea, "pnlControlArea");
            pnlControlArea.Controls.Add(pbrSearchProgress);
            pnlControlArea.Controls.Add(btnSearchIpRange);
            pnlControlArea.Controls.Add(lnklblSearchStatus);
            pnlControlArea.Controls.Add(lblSearchResult);
            pnlControlArea.Controls.Add(grplneSearchResult);
            pnlControlArea.Controls.Add(lvwSearchIPCameras);
            pnlControlArea.Controls.SetChildIndex(lvwSearchIPCameras, 0);
            pnlControlArea.Controls.SetChildIndex(grplneSearchResult, 0);
            pnlControlArea.Controls.SetChildIndex(lblSearchResult, 0);
            pnlControlArea.Controls.SetChildIndex(lblHeading, 0);
            pnlControlArea.Controls.SetChildIndex(lnklblSearchStatus, 0);
            pnlControlArea.Controls.SetChildIndex(btnSearchIpRange, 0);
            pnlControlArea.Controls.SetChildIndex(pbrSearchProgress, 0);
            resources.ApplyResources(lblSearchResult, "lblSearchResult");
            lblSearchResult.ImageKey = string.Empty;
            lblSearchResult.Name = "lblSearchResult";
            resources.ApplyResources(grplneSearchResult, "grplneSearchResult");
            grplneSearchResult.CustomXmlPath = null;
            grplneSearchResult.ImageKey = string.Empty;
            grplneSearchResult.LineColor = SystemColors.ControlDark;
            grplneSearchResult.Name = "grplneSearchResult";
            grplneSearchResult.SelectedTheme = DSUtilities.Controls.Themes.ControlsTheme.Normal;
            resources.ApplyResources(lnklblSearchStatus, "lnklblSearchStatus");
            lnklblSearchStatus.ActiveLinkColor = SystemColors.HotTrack;
            lnklblSearchStatus.ForeColor = SystemColors.HotTrack;
            lnklblSearchStatus.ImageKey = string.Empty;
            lnklblSearchStatus.LinkColor = SystemColors.HotTrack;
            lnklblSearchStatus.Name = "lnklblSearchStatus";
            lnklblSearchStatus.LinkClicked += lnklblScanFullNetwork_LinkClicked;
            resources.ApplyResources(btnHelp, "btnHelp");
            btnHelp.ImageKey = string.Empty;
            btnHelp.Name = "btnHelp";
            btnHelp.UseVisualStyleBackColor = true;
            btnHelp.Click += btnHelp_Click;
            resources.ApplyResources(btnAddCamera, "btnAddCamera");
            btnAddCamera.ImageKey = string.Empty;
            btnAddCamera.Name = "btnAddCamera";
            btnAddCamera.UseVisualStyleBackColor = true;
            btnAddCamera.Click += btnAddCamera_Click;
            resources.ApplyResources(btnClose, "btnClose");
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.ImageKey = string.Empty;
            btnClose.Name = "btnClose";
            btnClose.UseVisualStyleBackColor = true;
            resources.ApplyResources(btnSearchIpRange, "btnSearchIpRange");
            btnSearchIpRange.ImageKey = string.Empty;
            btnSearchIpRange.Name = "btnSearchIpRange";
            btnSearchIpRange.UseVisualStyleBackColor = true;
            btnSearchIpRange.Click += btnSearchIpRange_Click;
            resources.ApplyResources(pbrSearchProgress, "pbrSearchProgress");
            pbrSearchProgress.Name = "pbrSearchProgress";
            resources.ApplyResources(lvwSearchIPCameras, "lvwSearchIPCameras");
            lvwSearchIPCameras.BannerMessageColor = SystemColors.GrayText;
            lvwSearchIPCameras.BannerMessageWithLink = null;
            lvwSearchIPCameras.BannerTextTopAlignment = BannerTextTopAlignment.Top;
            lvwSearchIPCameras.BannerTextTopMargin = 20;
            lvwSearchIPCameras.Columns.AddRange(
              new[]
                {
                  lvwclmCameraBrand,
                  lvwclmCameraModel,
                  lvwclmIPAddress,
                  lvwclmPort
                });
            lvwSearchIPCameras.ColumnSortType = ColumnsSortType.LeftToRight;
            lvwSearchIPCameras.FullRowSelect = true;
            lvwSearchIPCameras.HideSelection = false;
            lvwSearchIPCameras.MultiSelect = false;
            lvwSearchIPCameras.Name = "lvwSearchIPCameras";
            lvwSearchIPCameras.OwnerDraw = true;
            lvwSearchIPCameras.ShowItemToolTips = true;
            lvwSearchIPCameras.SortableColumns = ((List<int>)(resources.GetObject("lvwSearchIPCameras.SortableColumns")));
            lvwSearchIPCameras.UseCompatibleStateImageBehavior = false;
            lvwSearchIPCameras.View = View.Details;
            lvwSearchIPCameras.BannerMessageLinkClicked += lnklblScanFullNetwork_LinkClicked;
            lvwSearchIPCameras.SelectedIndexChanged += lvwSearchIPCameras_SelectedIndexChanged;
            resources.ApplyResources(lvwclmCameraBrand, "lvwclmCameraBrand");
            resources.ApplyResources(lvwclmCameraModel, "lvwclmCameraModel");
            resources.ApplyResources(lvwclmIPAddress, "lvwclmIPAddress");
            resources.ApplyResources(lvwclmPort, "lvwclmPort");
            AcceptButton = btnClose;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            Name = "SearchIpCameraForm";
            FormClosing += SearchIPCameraForm_FormClosing;
            Load += SearchIPCameraForm_Load;
            Shown += SearchIpCameraForm_Shown;
            HelpRequested += SearchIPCameraForm_HelpRequested;
            pnlCommandArea.ResumeLayout(false);
            pnlControlArea.ResumeLayout(false);
            pnlControlArea.PerformLayout();
            ResumeLayout(false);
        }

        private void SearchIPCameraForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Lets the logic react whenever the dialog closes, whether by Add Camera, Close or the
            // window's close box.
            _searchIpCameraFormLogic.FormClosing();
        }

        private void SearchIpCameraForm_Shown(object sender, EventArgs e)
        {
            lvwSearchIPCameras.Focus();
        }

        /// <summary>
        /// Explicit implementation, so the logic can show the dialog modally through the interface.
        /// </summary>
        DialogResult ISearchIpCameraForm.ShowDialog() => base.ShowDialog();

        private Label lblSearchResult;
        private DSUtilities.Controls.GroupLine grplneSearchResult;
        private ListViewEx lvwSearchIPCameras;
        private ColumnHeader lvwclmCameraBrand;
        private ColumnHeader lvwclmCameraModel;
        private ColumnHeader lvwclmIPAddress;
        private ColumnHeader lvwclmPort;
        private LinkLabel lnklblSearchStatus;
        private Button btnHelp;
        private Button btnAddCamera;
        private Button btnClose;
        private Button btnSearchIpRange;
        private ProgressBar pbrSearchProgress;
    }
}
