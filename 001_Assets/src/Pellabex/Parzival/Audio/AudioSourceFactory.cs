using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Parzival.Audio
{
	/// <summary>
	/// Factory class for making audio source objects for modifying objects
	/// </summary>
	public class AudioSourceFactory : IPoolableFactory
	{
		private readonly AudioSource referenceSource;
		private readonly Transform parent;

		public AudioSourceFactory(AudioSource referenceSource, Transform parent)
		{
			this.referenceSource = referenceSource;
			this.parent = parent;
		}

		/// <summary>
		/// Clones the reference source under the parent for each new pool entry and hands both the
		/// copy and the reference to the poolable wrapper.
		/// </summary>
		public IPoolable Create()
		{
			AudioSource audioSource = Object.Instantiate(referenceSource, parent);
			return new PoolableAudioSource(audioSource, referenceSource);
		}
	}
}
