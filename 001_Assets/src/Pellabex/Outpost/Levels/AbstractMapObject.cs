/*
 * Base for objects placed on a level map, giving each an id, a layer reported by the subclass,
 * grid coordinates, a flag and an active state.
 */
using UnityEngine;
using Pellabex.Outpost.Levels.Data;

namespace Pellabex.Outpost.Levels
{
	public abstract class AbstractMapObject : MonoBehaviour
	{
		public string ObjectId;

		public abstract LayerType LayerType { get; }
		
		public bool IsActive
		{
			get; 
			protected set;
		}

		public int X
		{
			get; 
			set;
		}

		public int Y
		{
			get; 
			set;
		}

		public int Flag
		{
			get; 
			set;
		}

		/// <summary>
		/// Subclasses that override Awake must call this so IsActive starts true.
		/// </summary>
		protected virtual void Awake()
		{
			IsActive = true;
		}
	}
}
