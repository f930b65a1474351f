using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Cameras.FrameGrabber;
using Cameras.Settings;
using DSUtilities;
using IpCameraSearcher;
using Xunit;
using static Tests.UiThread;

namespace Tests
{
    public class CameraSearchTests
    {
        /// <summary>An xdg-open on PATH records the help URLs that would open.</summary>
        private static readonly string Opened = Path.GetTempFileName();

        static CameraSearchTests()
        {
            string bin = Directory.CreateDirectory(Opened + ".bin").FullName;
            File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"${1#*#}\" >> " + Opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + bin + "/xdg-open").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        private static IDisposable StartCameras(int ssdpPort, params string[] cameras) =>
            StartPython("../../../../stubs", "ipcamera.py --ssdp 127.0.0.1:" + ssdpPort + " --camera " + string.Join(" --camera ", cameras), cameras[0].Split(':')[0], 8080);

        private static void ShowForm(Action<SearchIpCameraForm, ListView> test) => Run(() =>
        {
            var form = new SearchIpCameraForm { HelpFileLinkForSearchIpCameraRangeForm = "adding-ip-camera.htm#search-ip-range" };
            form.Show();
            Assert.True(PumpUntil(() => Find<LinkLabel>(form, "lnklblSearchStatus").Text == "Done. Scan full network"));
            test(form, Find<ListView>(form, "lvwSearchIPCameras"));
            form.Close();
        });

        private static string[] Rows(ListView list) =>
            list.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();

        [Fact]
        public void UpnpSearchListsCamerasThatSortAndAddCameraReturnsTheChosenModel()
        {
            using (StartCameras(1900, "127.0.0.2:8080:Foscam:/snapshot.cgi", "127.0.0.3:8080:AXIS:/axis-cgi/jpg/image.cgi:root:pass"))
            {
                ShowForm((form, list) =>
                {
                    Assert.Equal(new[] { "Foscam FI8910W 127.0.0.2 Http: 8080", "AXIS M1011 127.0.0.3 Http: 8080" }, Rows(list));
                    Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
                    Assert.Equal("AXIS", list.Items[0].Text);
                    Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
                    Assert.Equal("Foscam", list.Items[0].Text);

                    var cell = list.Items[1].SubItems[1].Bounds;
                    Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
                    var models = list.Controls.OfType<ComboBox>().Single();
                    models.SelectedIndex = 1;
                    Raise(models, "OnSelectionChangeCommitted", EventArgs.Empty);
                    list.Items[1].Selected = true;
                    Assert.True(PumpUntil(() => form.AcceptButton == Find<Button>(form, "btnAddCamera")));
                    form.AcceptButton.PerformClick();
                    SearchedIpCameraInfo c = form.SelectedCamera;
                    Assert.Equal("OK Axis M1031-W 127.0.0.3:8080 Http True root pass",
                                 $"{form.DialogResult} {c.BrandName} {c.ModelName} {c.IpAddress}:{c.PortNumber} {c.PortType} {c.IsAuthenticationRequired} {c.UserName} {c.Password}");

                    Find<Button>(form, "btnHelp").PerformClick();
                    Assert.True(PumpUntil(() => File.ReadAllText(Opened).Contains("search-ip-cameras")));
                });
            }
        }

        [Fact]
        public void RangeDialogTakesAValidRangeAndTheSearchListsEachCameraThereOnce()
        {
            using (StartCameras(1901, "127.0.0.6:8080:Foscam:/snapshot.cgi", "127.0.0.7:8080:Web:/index.html"))
            {
                ShowForm((form, list) =>
                {
                    Assert.EndsWith("Scan full network", list.Controls.OfType<LinkLabel>().Single(banner => banner.Visible).Text);
                    for (int search = 0; search < 2; search++)
                    {
                        OnNextForm(f => f is SearchIpRangeForm, f =>
                        {
                            var addresses = All(f).OfType<TextBox>().ToArray();
                            string network = string.Join(".", new NetworkUtilities().GetFirstOrDefaultIPAddress().GetAddressBytes().Take(3));
                            Assert.Equal(search == 0 ? network + ".1 " + network + ".254" : "127.0.0.1 127.0.0.9", addresses[0].Text + " " + addresses[1].Text);
                            foreach (string range in new[] { " 127.0.0.9", "127.0.0 127.0.0.9", "127.0.0.1 127.0.0.300", "127.0.0.9 127.0.0.1", "127.0.0.1 127.0.0.9" })
                            {
                                addresses[0].Text = range.Split(' ')[0];
                                addresses[1].Text = range.Split(' ')[1];
                                Assert.Equal(range == "127.0.0.1 127.0.0.9", ((Button)f.AcceptButton).Enabled);
                            }

                            Raise(f, "OnHelpRequested", new HelpEventArgs(default));
                            f.AcceptButton.PerformClick();
                        });
                        Find<Button>(form, "btnSearchIpRange").PerformClick();
                        Assert.True(PumpUntil(() => Find<LinkLabel>(form, "lnklblSearchStatus").Text == "Search completed"));
                    }

                    Assert.Equal(new[] { "Foscam FI8910W 127.0.0.6 Http: 8080" }, Rows(list));
                    Assert.Equal(100, Find<ProgressBar>(form, "pbrSearchProgress").Value);
                    Assert.Contains("search-ip-range", File.ReadAllText(Opened));
                });
            }
        }

        [Fact]
        public void MapperTakesTheMatchingBrandWhoseImageWorksWithTheCredentialsThatWork()
        {
            using (StartCameras(1902, "127.0.0.11:8080:AXIS:/axis-cgi/jpg/image.cgi:root:pass", "127.0.0.12:8080:AXIS:/axis-cgi/jpg/image.cgi:root:other", "127.0.0.13:8080:Web:/index.html"))
            {
                var mapper = new CameraMapper(SettingsFactory.Instance.CreateIPCameraModelReader("CameraBrandAndModels.xml", StringConstants.CameraSettingsPath),
                                              new WorkingImageUrlRetriever(ImageUrlSourceFactory.Instance, new ImageUrlTesterFactory()));
                DataForAddCameraMethod c = mapper.GetSupportedCamera("127.0.0.11", 8080, "Axis Communications AB");
                Assert.Equal("Axis M1011,M1031-W True root pass", $"{c.BrandName} {string.Join(",", c.Models)} {c.IsAuthenticationRequired} {c.UserName} {c.Password}");
                Assert.Null(mapper.GetSupportedCamera("127.0.0.11", 8080, "Foscam"));
                c = mapper.GetSupportedCamera("127.0.0.12", 8080, null);
                Assert.Equal("True  ", $"{c.IsAuthenticationRequired} {c.UserName} {c.Password}");
                Assert.Null(mapper.GetSupportedCamera("127.0.0.13", 8080, null));
            }
        }
    }
}
