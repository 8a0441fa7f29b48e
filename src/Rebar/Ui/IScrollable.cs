namespace Rebar.Ui
{
    /// <summary>
    /// Something moved by a ScrollController; x and y are the scroll position in pages.
    /// </summary>
    public interface IScrollable
    {
        void SetScrollLocation(ScrollController scrollController, float x, float y);
    }
}
