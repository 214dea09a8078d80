/*
 * Declares an Outpost class whose only member is an empty public constructor.
 */
using Pellabex.Senso.Reflection;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Outpost
{
	public class CutsceneLoader
	{
		public CutsceneLoader()
		{
		}
	}
}
