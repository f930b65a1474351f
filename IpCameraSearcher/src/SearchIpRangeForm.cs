/*
 * The dialog for entering an IPv4 start and end address. It seeds both boxes with the local
 * network's .1 to .254 and keeps the Search button enabled only while the two texts form a valid
 * ascending range. It returns the range through SearchIpRangeFormDefaultValues after the dialog
 * closes with OK. F1 and the Help button both open the help topic named in HelpFileLink.
 */
using DSUtilities;
using DSUtilities.Templates;
using IpCameraSearcher.RangeSearcher;
using IpCameraSearcher.StringResource;

namespace IpCameraSearcher;

public class SearchIpRangeFormDefaultValues
{
    public IPAddress StartIpAddress { get; set; }

    public IPAddress EndIpAddress { get; set; }
}

public class SearchIpRangeForm : ThemedFormTemplate
{
    private readonly TextBox txtStartIpAddress = new TextBox { Bounds = new Rectangle(150, 40, 190, 20) };
    private readonly TextBox txtEndIpAddress = new TextBox { Bounds = new Rectangle(150, 72, 190, 20) };
    /// <summary>
    /// A DialogResult of OK makes a click close the dialog; Enter does the same through
    /// AcceptButton.
    /// </summary>
    private readonly Button btnSearch = new Button { DialogResult = DialogResult.OK, Bounds = new Rectangle(192, 10, 75, 25) };

    public SearchIpRangeForm(IPAddress localAddress)
    {
        var btnCancel = new Button { DialogResult = DialogResult.Cancel, Bounds = new Rectangle(273, 10, 75, 25), Text = Strings.SearchIpRangeForm_Cancel };
        var btnHelp = new Button { Bounds = new Rectangle(12, 10, 75, 25), Text = Strings.SearchIpRangeForm_Help };
        btnSearch.Text = Strings.SearchIpRangeForm_Search;
        pnlCommandArea.Controls.AddRange(new Control[] { btnHelp, btnSearch, btnCancel });
        pnlControlArea.Controls.AddRange(new Control[]
        {
            new Label { Text = Strings.SearchIpRangeForm_StartIpAddress, Bounds = new Rectangle(12, 43, 130, 20) }, txtStartIpAddress,
            new Label { Text = Strings.SearchIpRangeForm_EndIpAddress, Bounds = new Rectangle(12, 75, 130, 20) }, txtEndIpAddress
        });
        Text = lblHeading.Text = Strings.SearchIpRangeForm_Title;
        lblHeading.SetBounds(12, 8, 330, 20);
        ClientSize = new Size(360, 160);
        AcceptButton = btnSearch;
        CancelButton = btnCancel;
        btnHelp.Click += (sender, e) => ShowHelp();
        HelpRequested += (sender, e) => ShowHelp();
        txtStartIpAddress.TextChanged += IpAddress_TextChanged;
        txtEndIpAddress.TextChanged += IpAddress_TextChanged;

        string network = string.Join(".", localAddress.GetAddressBytes().Take(3));
        txtStartIpAddress.Text = network + ".1";
        txtEndIpAddress.Text = network + ".254";
    }

    public string HelpFileLink { get; set; }

    public SearchIpRangeFormDefaultValues SearchIpRangeFormDefaultValues
    {
        // Parses without checks, so read this only after OK, when validation has enabled Search.
        get => new SearchIpRangeFormDefaultValues { StartIpAddress = IPAddress.Parse(txtStartIpAddress.Text), EndIpAddress = IPAddress.Parse(txtEndIpAddress.Text) };
        set
        {
            // Setting the text fires TextChanged, which revalidates the Search button.
            txtStartIpAddress.Text = value.StartIpAddress.ToString();
            txtEndIpAddress.Text = value.EndIpAddress.ToString();
        }
    }

    private void IpAddress_TextChanged(object sender, EventArgs e)
    {
        // Both values must parse and start must not exceed end. A comparison with null is false,
        // so any unparsable text disables Search.
        btnSearch.Enabled = ParseIPv4(txtStartIpAddress.Text) <= ParseIPv4(txtEndIpAddress.Text);
    }

    /// <summary>
    /// The part count rejects short forms such as "127.0.0", which IPAddress.TryParse would accept.
    /// Parsed addresses become numbers through ToUInt32, so they compare in address order.
    /// </summary>
    private static uint? ParseIPv4(string text) => text.Split('.').Length == 4 && IPAddress.TryParse(text, out IPAddress address) ? IPCameraSearcher.ToUInt32(address) : (uint?)null;

    private void ShowHelp() => ProductServices.Instance.ShowHelpGuide(HelpFileLink);
}
