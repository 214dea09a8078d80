namespace Pellabex.Parzival.UI
{
    /// <summary>
    /// Where on the screen a HintMessageView slides in.
    /// </summary>
    public enum HintMessagePosition
    {
        Top,
        TopLeft,
        TopRight,
        Bottom,
        BottomLeft,
        BottomRight
    }
}
