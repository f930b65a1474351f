/*
 * Exercises DownloaderForm end to end: a local Python HTTP server serves a copy of this test
 * assembly, and each test checks the saved file and whether it ran, which the copy's Started.Main
 * marks with a ".started" file.
 */
using DSUtilities.Downloader;
using Xunit;
using static Tests.UiThread;

namespace Tests;

public class DownloaderTests
{
    private static string Download(string url, Action beforeShow = null)
    {
        // GetTempFileName creates a file, so the ".d" suffix yields a fresh directory name beside
        // it.
        string folder = Directory.CreateDirectory(Path.GetTempFileName() + ".d").FullName;
        File.Copy(typeof(Started).Assembly.Location, folder + "/setup.exe");
        using (StartPython(folder, "-m http.server 8765 --bind 127.0.0.1"))
        {
            Run(() =>
            {
                // Runs on the UI thread before the modal loop starts, so timers created here tick
                // inside that loop.
                beforeShow?.Invoke();
                new DownloaderForm(folder + "/installed.exe", "Some Product", url).ShowDialog();
            });
        }
        return folder + "/installed.exe";
    }

    [Fact]
    public void DownloadsTheExecutableAndStartsIt()
    {
        string executablePath = Download("http://127.0.0.1:8765/setup.exe");
        Assert.Equal(File.ReadAllBytes(typeof(Started).Assembly.Location), File.ReadAllBytes(executablePath));
        Assert.True(PumpUntil(() => File.Exists(executablePath + ".started")));
    }

    [Fact]
    public void FailedDownloadShowsTheErrorAndStartsNothing()
    {
        string caption = null;
        // The first visible form other than the downloader is taken as the error display; its
        // caption is recorded and it is closed.
        string executablePath = Download("http://127.0.0.1:8765/missing.exe", () => OnNextForm(f => !(f is DownloaderForm), f =>
        {
            caption = f.Text;
            f.DialogResult = DialogResult.OK;
        }));
        Assert.Equal("Some Product", caption);
        Assert.False(File.Exists(executablePath + ".started"));
    }
}
