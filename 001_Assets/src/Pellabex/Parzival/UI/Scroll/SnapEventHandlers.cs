namespace Pellabex.Parzival.UI.Scroll
{
    /// <summary>
    /// SnapScrollRect starts snapping from the page oldItemIndex to the page newItemIndex.
    /// </summary>
    public delegate void SnapEventStartHandler(int oldItemIndex, int newItemIndex);

    /// <summary>
    /// SnapScrollRect came to rest on the page itemIndex.
    /// </summary>
    public delegate void SnapEventEndHandler(int itemIndex);
}
