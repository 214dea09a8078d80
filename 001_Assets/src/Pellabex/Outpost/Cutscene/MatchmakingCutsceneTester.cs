/*
 * Debug harness that draws Loop and Transition buttons for the matchmaking cutscene. Once the
 * transition ends, it hides the cutscene object and shows the fakeMap object.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Pellabex.Outpost.Cutscene
{
    public class MatchmakingCutsceneTester : MonoBehaviour
    {
        [SerializeField] private MatchmakingCutsceneController controller;
        [SerializeField] private GameObject mercenaryPrefab;
        [SerializeField] private PlayableDirector fakeMap;

        private void Start()
        {
            controller.TransitionComplete += ControllerOnTransitionComplete;
        }

        private void ControllerOnTransitionComplete()
        {
            controller.gameObject.SetActive(false);
            fakeMap.gameObject.SetActive(true);
        }

        private void OnGUI()
        {
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Loop"))
            {
                // Each Loop press instantiates a new prefab copy and restarts the loop with it.
                controller.PlayLoop(Instantiate(mercenaryPrefab));
            }
            
            if (GUILayout.Button("Transition"))
            {
                controller.PlayTransition();
            }
            
            GUILayout.EndHorizontal();
        }
    }
}
