/*
 * A list view that overlays a message banner with a link, sorts by clickable columns, and lets a
 * cell with several choices be switched through a drop-down. The banner is a LinkLabel placed on
 * the list's parent above the list, and its clicks are forwarded as BannerMessageLinkClicked.
 * Sorting keeps the chosen column and direction in fields that CompareItems reads.
 */
using System.Collections.ObjectModel;

namespace SMPCustomControls.DSListViewProvider;

/// <summary>
/// A cell that carries alternative texts, such as the model names of one camera; the cell's Text is
/// the current choice.
/// </summary>
public class ListViewSubItemEx : ListViewItem.ListViewSubItem
{
    public ListViewSubItemEx(string text, Collection<string> items)
    {
        Text = text;
        Items = items;
    }

    public Collection<string> Items { get; }
}

public class ListViewEx : ListView
{
    private readonly LinkLabel _banner = new LinkLabel { Visible = false };
    private BannerMessageWithLink _bannerMessageWithLink;
    /// <summary>
    /// -1 means no column is sorted yet, so the first click on any column sorts ascending.
    /// </summary>
    private int _sortColumn = -1;
    private bool _sortDescending;

    public ListViewEx()
    {
        _banner.LinkClicked += (sender, e) => BannerMessageLinkClicked?.Invoke(this, e);
    }

    public event LinkLabelLinkClickedEventHandler BannerMessageLinkClicked;

    public Color BannerMessageColor { get; set; }

    public BannerTextTopAlignment BannerTextTopAlignment { get; set; }

    public int BannerTextTopMargin { get; set; }

    public ColumnsSortType ColumnSortType { get; set; }

    public List<int> SortableColumns { get; set; }

    public BannerMessageWithLink BannerMessageWithLink
    {
        get => _bannerMessageWithLink;
        set
        {
            _bannerMessageWithLink = value;
            // A null value or an empty message just hides the banner.
            _banner.Visible = !string.IsNullOrEmpty(value?.Message);
            if (_banner.Visible)
            {
                _banner.Text = (value.Message + Environment.NewLine + value.LinkText).Trim();
                // The link starts at the text length minus the link length, so it covers the link
                // text at the end. With an empty link text, the newline is trimmed away and the
                // link area has zero length.
                _banner.LinkArea = new LinkArea(_banner.Text.Length - value.LinkText.Length, value.LinkText.Length);
                _banner.ForeColor = BannerMessageColor;
                _banner.BackColor = BackColor;
                // Bounds are in the parent's coordinates, inset 2 pixels from each side of the
                // list, so Parent must already be set.
                _banner.SetBounds(Left + 2, Top + BannerTextTopMargin, Width - 4, 80);
                Parent.Controls.Add(_banner);
                _banner.BringToFront();
            }
        }
    }

    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) => e.DrawDefault = true;

    protected override void OnDrawItem(DrawListViewItemEventArgs e) => e.DrawDefault = true;

    protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e) => e.DrawDefault = true;

    protected override void OnColumnClick(ColumnClickEventArgs e)
    {
        base.OnColumnClick(e);
        if (SortableColumns?.Contains(e.Column) == true)
        {
            // Clicking the sorted column again flips the direction; any other column starts
            // ascending.
            _sortDescending = e.Column == _sortColumn && !_sortDescending;
            _sortColumn = e.Column;
            // Assigning a new sorter makes the list sort right away.
            ListViewItemSorter = Comparer<ListViewItem>.Create(CompareItems);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Only cells with at least two choices open the drop-down; all other cells behave as
        // usual.
        if (HitTest(e.Location).SubItem is ListViewSubItemEx subItem && subItem.Items.Count > 1)
        {
            ShowDropDown(subItem);
        }
    }

    private int CompareItems(ListViewItem x, ListViewItem y)
    {
        // The clicked column is compared first, then every column from the left as tie-breakers;
        // rows equal in all columns yield 0.
        int result = new[] { _sortColumn }.Concat(Enumerable.Range(0, Columns.Count))
            .Select(column => string.Compare(x.SubItems[column].Text, y.SubItems[column].Text, StringComparison.CurrentCulture))
            .FirstOrDefault(compared => compared != 0);
        // Example: for texts "A" and "B", ascending gives a negative result and B sorts after A;
        // descending negates it, so B comes first.
        return _sortDescending ? -result : result;
    }

    private void ShowDropDown(ListViewSubItemEx subItem)
    {
        var dropDown = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = subItem.Bounds };
        dropDown.Items.AddRange(subItem.Items.ToArray<object>());
        dropDown.SelectedItem = subItem.Text;
        // Only a choice the user commits is written back to the cell; programmatic selection
        // changes are not.
        dropDown.SelectionChangeCommitted += (sender, e) => subItem.Text = (string)dropDown.SelectedItem;
        // Disposal is deferred until the close event has returned, so the combo box is not torn
        // down while it is still raising that event.
        dropDown.DropDownClosed += (sender, e) => BeginInvoke(new Action(dropDown.Dispose));
        Controls.Add(dropDown);
        dropDown.BringToFront();
        dropDown.Focus();
        dropDown.DroppedDown = true;
    }
}
