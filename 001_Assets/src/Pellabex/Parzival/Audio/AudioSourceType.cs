namespace Pellabex.Parzival.Audio
{
	/// <summary>
	/// Which of AudioManager's source pools plays a sound: Default is 2D (UI and effects heard everywhere), Music the
	/// single music source, ThreeD positional sources in the world.
	/// </summary>
	public enum AudioSourceType
	{
		/// <summary>
		/// Default is the zero value, so an unset field of this type plays through the 2D pool.
		/// </summary>
		Default,
		Music,
		ThreeD
	}
}
