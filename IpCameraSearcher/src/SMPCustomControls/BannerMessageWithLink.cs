/*
 * Banner text with a trailing link, for the list view. Empty has an empty message, which
 * ListViewEx treats as hiding the banner. The enums each offer one choice.
 */
namespace SMPCustomControls;

public class BannerMessageWithLink
{
    public static readonly BannerMessageWithLink Empty = new BannerMessageWithLink(string.Empty, string.Empty);

    public BannerMessageWithLink(string message, string linkText)
    {
        Message = message;
        LinkText = linkText;
    }

    public string Message { get; }

    public string LinkText { get; }
}

public enum BannerTextTopAlignment
{
    Top
}

public enum ColumnsSortType
{
    LeftToRight
}
