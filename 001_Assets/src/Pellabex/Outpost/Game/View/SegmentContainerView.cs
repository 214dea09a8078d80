/*
 * Shows a count as a row of segment images, all hidden on Awake; SetTotal hides every segment,
 * then lights as many as the total from one end.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.Game.View {
    public class SegmentContainerView : BaseUIView {
        [SerializeField]
        private Image[] segments;

        protected override void Awake() {
            base.Awake();

            foreach (Image t in segments) {
                t.enabled = false;
            }
        }

        /// <summary>
        /// Right-aligned, 5 segments with total 2 light indices 4 and 3; a total at or above the
        /// length lights all of them.
        /// </summary>
        public void SetTotal(uint total, bool leftAligned = true) {
            foreach (Image t in segments) {
                t.enabled = false;
            }

            for (int i = 0; i < segments.Length; i++) {
                if (i >= total) {
                    continue;
                }

                if (leftAligned) {
                    segments[i].enabled = true;
                } else {
                    segments[segments.Length - i - 1].enabled = true;
                }
            }
        }
    }
}
