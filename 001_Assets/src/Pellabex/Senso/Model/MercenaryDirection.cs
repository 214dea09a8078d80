namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Direction a tank-controlled vehicle is driving in.
    /// </summary>
    public enum MercenaryDirection
    {
        /// <summary>
        /// None is the first member, so default(MercenaryDirection) is None.
        /// </summary>
        None,
        Forward,
        Backwards
    }
}
