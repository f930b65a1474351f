using System;
using System.IO;
using System.Windows.Forms;
using DSUtilities.Downloader;
using Xunit;

namespace Tests
{
    public class DownloaderTests
    {
        private static string Download(string file, out string served, Action beforeShow = null)
        {
            served = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.Copy(typeof(Started).Assembly.Location, Path.Combine(served, file));
            string executablePath = Path.Combine(Directory.CreateDirectory(Path.Combine(served, "target")).FullName, "setup.exe");
            using (UiThread.StartPython(served, "-m http.server 8765 --bind 127.0.0.1", "127.0.0.1", 8765))
            {
                UiThread.Run(() =>
                {
                    beforeShow?.Invoke();
                    new DownloaderForm(executablePath, "Some Product", "http://127.0.0.1:8765/setup.exe").ShowDialog();
                });
            }
            return executablePath;
        }

        [Fact]
        public void DownloadsTheExecutableAndStartsIt()
        {
            string executablePath = Download("setup.exe", out string served);

            Assert.Equal(File.ReadAllBytes(Path.Combine(served, "setup.exe")), File.ReadAllBytes(executablePath));
            Assert.True(UiThread.PumpUntil(() => File.Exists(executablePath + ".started")));
        }

        [Fact]
        public void FailedDownloadShowsTheErrorAndStartsNothing()
        {
            string caption = null;
            string executablePath = Download("other.exe", out _,
                () => UiThread.OnNextForm(form => !(form is DownloaderForm), form => { caption = form.Text; form.DialogResult = DialogResult.OK; }));

            Assert.Equal("Some Product", caption);
            Assert.False(File.Exists(executablePath + ".started"));
        }
    }
}
