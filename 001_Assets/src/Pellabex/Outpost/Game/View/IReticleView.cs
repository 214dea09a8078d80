namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// An aiming reticle drawn in front of a mercenary (StraightReticleView, AngleReticleSlicedView). Each takes its
    /// own SetParams; Reset rebuilds the mesh from them.
    /// </summary>
    public interface IReticleView
    {
        void Enable();

        void Disable();

        void Reset();
    }
}
