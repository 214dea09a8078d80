/*
 * Component that only holds a VfxTrigger and an ObjectAnimator array assigned in the Inspector.
 */
using Pellabex.Parzival.Vfx;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    public class VfxTestBed : MonoBehaviour
    {
        [SerializeField] private VfxTrigger trigger;
        [SerializeField] private ObjectAnimator[] animators;
    }
}
