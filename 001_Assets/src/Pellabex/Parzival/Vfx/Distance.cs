namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Where VfxBackDrop puts its quad: at the distance set in its field, just inside the camera's far clip plane, or
    /// just beyond its near clip plane.
    /// </summary>
    public enum Distance
    {
        /// <summary>
        /// Unity serializes enum fields by integer value, so reordering these members changes saved
        /// assets.
        /// </summary>
        Field,
        Far,
        Near
    }
}
