/*
 * Declares a MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
  public class MatchmakingView : MonoBehaviour {
    
  }
}
