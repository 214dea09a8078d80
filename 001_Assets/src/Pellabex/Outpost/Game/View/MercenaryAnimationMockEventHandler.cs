/*
 * Provides empty handlers, marked AnimationCallback, for OnShootStart and OnShootComplete on a
 * GameObject that must also have an Animator.
 */
using Pellabex.Parzival.Animation;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
  [RequireComponent(typeof(Animator))]
  public class MercenaryAnimationMockEventHandler : MonoBehaviour
  {
    [AnimationCallback]
    public void OnShootStart()
    {

    }

    [AnimationCallback]
    public void OnShootComplete()
    {

    }
  }
}
