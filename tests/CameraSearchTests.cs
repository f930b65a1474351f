/*
 * UI tests that run the camera search dialog against a stub process that announces cameras over
 * SSDP and serves their image paths. ShowForm starts the stub with a search address and a camera
 * list, opens the dialog on the UI thread, and waits until the UPnP search reports done. It then
 * runs the test body and closes the form. The tests check the list rows, sorting, the model
 * drop-down, the Add Camera result, the range dialog's validation and remembered range, duplicate
 * suppression, and which help topic was opened.
 */
using DSUtilities;
using IpCameraSearcher;
using Xunit;
using static Tests.UiThread;

namespace Tests;

public class CameraSearchTests
{
    static CameraSearchTests()
    {
        // Starts each run with an empty marker file; the help assertions later read it to see
        // which help URL was opened.
        File.WriteAllText("/tmp/xdg-opened", "");
        // A directory three levels up goes first in PATH, so a launcher placed there is found
        // before any system one.
        Environment.SetEnvironmentVariable("PATH", Path.GetFullPath("../../..") + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    private static void ShowForm(string cameras, Action<SearchIpCameraForm, ListView> test)
    {
        // Each camera argument is address:port:brand:path, with an optional user name and password
        // appended.
        using (StartPython("../../../../stubs", "ipcamera.py --ssdp " + cameras))
        {
            Run(() =>
            {
                var form = new SearchIpCameraForm { HelpFileLinkForSearchIpCameraRangeForm = "adding-ip-camera.htm#search-ip-range" };
                form.Show();
                // Waits for the UPnP completion text before the test body runs.
                Assert.True(PumpUntil(() => Find<LinkLabel>(form, "lnklblSearchStatus").Text == "Done. Scan full network"));
                test(form, Find<ListView>(form, "lvwSearchIPCameras"));
                form.Close();
            });
        }
    }

    /// <summary>
    /// Flattens the rows into one line: cells joined by spaces, rows separated by commas, for
    /// single-string asserts.
    /// </summary>
    private static string Rows(ListView list) => string.Join(", ", list.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));

    [Fact]
    public void UpnpSearchListsCamerasThatSortAndAddCameraReturnsTheChosenModel()
    {
        ShowForm("127.0.0.1:1900 --camera 127.0.0.2:8080:Foscam:/snapshot.cgi --camera 127.0.0.3:8080:AXIS:/axis-cgi/jpg/image.cgi:root:pass --camera 127.0.0.4:8080:Foscam:/axis-cgi/jpg/image.cgi", (form, list) =>
        {
            Assert.Equal("Foscam FI8910W 127.0.0.2 Http: 8080, AXIS M1011 127.0.0.3 Http: 8080", Rows(list));
            // Two clicks on column 0 sort ascending, then descending.
            Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
            Assert.Equal("AXIS", list.Items[0].Text);
            Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
            Assert.Equal("Foscam", list.Items[0].Text);

            var cell = list.Items[1].SubItems[1].Bounds;
            // A click inside the model cell of row 1 opens the drop-down, because that cell holds
            // several models.
            Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
            var models = list.Controls.OfType<ComboBox>().Single();
            models.SelectedIndex = 1;
            Raise(models, "OnSelectionChangeCommitted", EventArgs.Empty);
            list.Items[1].Selected = true;
            // Waits until selecting the row makes Add Camera the accept button.
            Assert.True(PumpUntil(() => form.AcceptButton == Find<Button>(form, "btnAddCamera")));
            form.AcceptButton.PerformClick();
            SearchedIpCameraInfo c = form.SelectedCamera;
            // The result carries the model picked in the drop-down and the credentials that worked
            // for it.
            Assert.Equal("OK Axis M1031-W 127.0.0.3:8080 Http True root pass",
                         $"{form.DialogResult} {c.BrandName} {c.ModelName} {c.IpAddress}:{c.PortNumber} {c.PortType} {c.IsAuthenticationRequired} {c.UserName} {c.Password}");

            Find<Button>(form, "btnHelp").PerformClick();
            Assert.True(PumpUntil(() => File.ReadAllText("/tmp/xdg-opened").Contains("Help/adding-ip-camera.htm#search-ip-cameras")));
        });
    }

    [Fact]
    public void RangeDialogTakesAValidRangeAndTheSearchListsEachCameraThereOnce()
    {
        ShowForm("127.0.0.1:1901 --camera 127.0.0.6:8080:Foscam:/snapshot.cgi:admin:secret --camera 127.0.0.7:8080:Web:/index.html", (form, list) =>
        {
            // No supported camera was found, so the unnamed banner on the list's parent shows its
            // link text.
            Assert.EndsWith("Scan full network", list.Parent.Controls.OfType<LinkLabel>().Single(banner => banner.Visible && banner.Name == "").Text);
            string network = string.Join(".", new NetworkUtilities().GetFirstOrDefaultIPAddress().GetAddressBytes().Take(3));
            // The first dialog shows the local-network default; the second shows the range
            // searched before.
            foreach (string seeded in new[] { network + ".1 " + network + ".254", "127.0.0.1 127.0.0.9" })
            {
                OnNextForm(f => f is SearchIpRangeForm, f =>
                {
                    var addresses = f.Controls[0].Controls.OfType<TextBox>().ToArray();
                    Assert.Equal(seeded, addresses[0].Text + " " + addresses[1].Text);
                    // A blank start, a three-part start and a reversed range must each disable
                    // Search; only the last pair enables it.
                    foreach (string range in new[] { " 127.0.0.9", "127.0.0 127.0.0.9", "127.0.0.9 127.0.0.1", "127.0.0.1 127.0.0.9" })
                    {
                        addresses[0].Text = range.Split(' ')[0];
                        addresses[1].Text = range.Split(' ')[1];
                        Assert.Equal(range == "127.0.0.1 127.0.0.9", ((Button)f.AcceptButton).Enabled);
                    }

                    // F1 in a text box reaches the template's key handling and opens the range
                    // help topic.
                    Raise(addresses[1], "ProcessCmdKey", new Message(), Keys.F1);
                    f.AcceptButton.PerformClick();
                });
                Find<Button>(form, "btnSearchIpRange").PerformClick();
                Assert.True(PumpUntil(() => Find<LinkLabel>(form, "lnklblSearchStatus").Text == "Search completed"));
            }

            // Two searches over the same range list the one camera only once, progress ends at
            // 100, and the camera needs authentication yet has no accepted user name.
            Assert.Equal("Foscam FI8910W 127.0.0.6 Http: 8080 100 True", $"{Rows(list)} {Find<ProgressBar>(form, "pbrSearchProgress").Value} {form.SelectedCamera.IsAuthenticationRequired}{form.SelectedCamera.UserName}");
            Assert.Contains("Help/adding-ip-camera.htm#search-ip-range", File.ReadAllText("/tmp/xdg-opened"));
        });
    }
}
