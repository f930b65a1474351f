/*
 * Downloads a file from a URL to a local path while a progress bar tracks it, then launches the
 * downloaded file. The constructor wires the WebClient events and holds the download back until
 * the form is first shown. The completion handler shows an error box, starts the file, or does
 * nothing on cancel, and closes the form in every case. The cancel button only requests
 * cancellation, which then ends in that same completion handler.
 */
using System.ComponentModel;

namespace DSUtilities.Downloader;

public class DownloaderForm : Form
{
    private readonly string _executablePath;
    private readonly WebClient _webClient = new WebClient();

    public DownloaderForm(string executablePath, string title, string downloadUrl)
    {
        InitializeComponent();

        _executablePath = executablePath;
        Text = title;
        // The status label's resource text holds a format placeholder, and the title fills it.
        lblStatus.Text = string.Format(lblStatus.Text, title);
        _webClient.DownloadProgressChanged += (sender, e) => pbrDownload.Value = e.ProgressPercentage;
        _webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
        Shown += (sender, e) => _webClient.DownloadFileAsync(new Uri(downloadUrl), executablePath);
    }

    private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        if (e.Error != null && !e.Cancelled)
        {
            MessageBox.Show(this, e.Error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else if (!e.Cancelled)
        {
            Process.Start(_executablePath);
        }

        Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        _webClient.CancelAsync();
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(DownloaderForm));
        lblStatus = new Label();
        pbrDownload = new ProgressBar();
        btnCancel = new Button();
        SuspendLayout();
        resources.ApplyResources(lblStatus, "lblStatus");
        lblStatus.Name = "lblStatus";
        resources.ApplyResources(pbrDownload, "pbrDownload");
        pbrDownload.Name = "pbrDownload";
        resources.ApplyResources(btnCancel, "btnCancel");
        btnCancel.Name = "btnCancel";
        btnCancel.Click += btnCancel_Click;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        Controls.Add(lblStatus);
        Controls.Add(pbrDownload);
        Controls.Add(btnCancel);
        Name = "DownloaderForm";
        ResumeLayout(false);
    }

    private Label lblStatus;
    private ProgressBar pbrDownload;
    private Button btnCancel;
}
