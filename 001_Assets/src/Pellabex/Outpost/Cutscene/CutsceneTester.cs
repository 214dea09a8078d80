/*
 * Draws a debug Play button that instantiates the mercenary prefab and hands the copy to the
 * cutscene controller, which acts only on the first call.
 */
using UnityEngine;

namespace Pellabex.Outpost.Cutscene
{
    public class CutsceneTester : MonoBehaviour
    {
        [SerializeField] private CutsceneController controller;
        [SerializeField] private GameObject mercenaryPrefab;

        private void OnGUI()
        {
            GUILayout.BeginHorizontal();
            
            if (GUILayout.Button("Play"))
            {
                controller.Play(Instantiate(mercenaryPrefab));
            }
            
            GUILayout.EndHorizontal();
        }
    }
}
