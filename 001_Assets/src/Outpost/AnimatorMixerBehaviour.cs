/*
 * Declares an empty Outpost class that has no members.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Outpost
{
	public class AnimatorMixerBehaviour
    {
    }
}
