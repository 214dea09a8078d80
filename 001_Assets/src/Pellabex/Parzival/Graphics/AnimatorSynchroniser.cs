/*
 * Debug button that fires triggers[i] on animators[i] for every animator in the same frame, so
 * triggers needs at least as many entries as animators.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    public class AnimatorSynchroniser : MonoBehaviour
    {
        [SerializeField]
        private Animator[] animators;

        [SerializeField]
        private string[] triggers;

        private void OnGUI()
        {
            if (GUI.Button(new Rect(10,10,100,100), "Trigger"))
            {
                for (int i = 0; i < animators.Length; i++)
                {
                    animators[i].SetTrigger(triggers[i]);
                }
            }
        }
    }
}
