namespace Pellabex.Outpost.UI.View
{
    /// <summary>
    /// The main menu's pages, in the order of OutpostView's SnapScrollRect items (it starts on item 1, the main menu).
    /// </summary>
    public enum RootPanel
    {
        /// <summary>
        /// Values are cast to and from scroll item indexes, so their order matters.
        /// </summary>
        Shop,
        Main,
        Squad,
        Guild
    }
}
