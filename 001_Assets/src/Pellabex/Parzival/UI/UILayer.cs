namespace Pellabex.Parzival.UI
{
    /// <summary>
    /// The UI canvases, back to front. UIManager.InitCanvases casts the child index of the scene's "[UI]" root to
    /// this enum, so the first four values follow the order of its children. Global is not one of them: it is
    /// OutpostApp's canvas, which lives across scenes (UIManager.GetCanvas).
    /// The spellings are the code's own.
    /// </summary>
    public enum UILayer
    {
        Backgroud,
        Middlegroud,
        Foreground,
        Uberground,
        /// <summary>
        /// Global must stay last: InitCanvases casts child indices from 0, so only a fifth child
        /// would map to it.
        /// </summary>
        Global
    }
}
