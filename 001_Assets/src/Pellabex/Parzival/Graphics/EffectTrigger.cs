/*
 * Debug button that starts a coroutine firing the "Activate" trigger on each animator in turn, one
 * second of scaled time apart.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pellabex.Parzival.Graphics
{
    public class EffectTrigger : MonoBehaviour
    {
        [SerializeField]
        private Animator[] animators;

        [SerializeField]
        private float delay;

        private float time;
        private int index;

        private void Start()
        {
             time = 0f;
        }

        private void Update()
        {
            time += UnityEngine.Time.deltaTime;
        }

        private void OnGUI()
        {
            if (GUI.Button(new Rect(10, 10, 100, 100), "Fire"))
            {
                // index is a field, so a second press while a sequence runs restarts the count for
                // every running coroutine, and each of them advances the same counter.
                index = 0;
                StartCoroutine(Trigger());
            }
        }

        private IEnumerator Trigger()
        {
            while (index < this.animators.Length)
            {
                animators[index].SetTrigger("Activate");
                
                yield return new WaitForSeconds(1);

                index++;
            }
        }
    }
}
