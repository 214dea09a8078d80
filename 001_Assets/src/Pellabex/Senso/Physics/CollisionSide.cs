namespace Pellabex.Senso.Physics
{
	/// <summary>
	/// Face of a box hit by a moving segment: Left/Right (X), Bottom/Top (Z), Back/Front (Y, lower/upper), or the start already Inside.
	/// </summary>
	public enum CollisionSide
	{
		/// <summary>
		/// None is first, so a default CollisionSide means no collision.
		/// </summary>
		None,
		Left,
		Right,
		Top,
		Bottom,
		Front,
		Back,
		Inside
	}
}
