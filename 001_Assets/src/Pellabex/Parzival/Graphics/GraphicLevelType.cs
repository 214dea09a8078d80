namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// What a GraphicLevel's name is matched against: the device model, the GPU name, the graphics API, or nothing
    /// (the fallback level). GraphicLevelManager tries them in this order.
    /// </summary>
    public enum GraphicLevelType
    {
        Device,
        Gpu,
        Api,
        /// <summary>
        /// Default is tried last, as the fallback when no named level matches.
        /// </summary>
        Default
    }
}
