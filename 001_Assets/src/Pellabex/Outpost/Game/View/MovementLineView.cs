/*
 * Draws a chain of arrows from one entity toward another and moves a highlight arrow along it.
 * After Init supplies the two entities, each Update places this object at the start entity and
 * turns it to face the end entity. Only when the whole-unit distance changes does it rebuild the
 * chain of clones from the template arrow. The items list holds the template at index 0 followed
 * by the clones, and the animated arrow steps through that list every tenth frame.
 */
using System.Collections.Generic;
using Pellabex.Parzival.UnityObject;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class MovementLineView : MonoBehaviour
    {
        [SerializeField]
        private GameObject arrowGameObject;

        [SerializeField]
        private GameObject animatedArrowGameObject;

        private const float WorldUnitPerItem = 1f;
        private const int AnimatedArrowFrequency = 10;

        private List<GameObject> items = new List<GameObject>();

        /// <summary>
        /// Starts at -1 so the first Update always builds the chain, even when the distance is
        /// zero.
        /// </summary>
        private int itemCount = -1;

        private EntityView startEntity;

        private EntityView endEntity;

        private int animatedArrowCounter;

        private int animatedArrowIndex;

        public void Init(EntityView startEntity, EntityView endEntity)
        {
            this.startEntity = startEntity;
            this.endEntity = endEntity;
        }

        /// <summary>
        /// Init must have run first, because both entities are read every frame.
        /// </summary>
        private void Update()
        {
            var startPosition = this.startEntity.transform.localPosition;
            var endPosition = this.endEntity.transform.localPosition;

            transform.position = startPosition;

            var vector = endPosition - startPosition;
            var distance = Vector3.Distance(startPosition, endPosition);

            // Atan2(x, z) gives the yaw measured from +Z, so an end point straight along +X yields
            // 90 degrees.
            var angle = Mathf.Atan2(vector.x, vector.z) * Mathf.Rad2Deg;
            // Example: a distance of 3.7 gives three clones and a ratio of 1/3.
            var newItemCount = Mathf.FloorToInt(distance / WorldUnitPerItem);
            var newRatio = 1f / newItemCount;

            transform.eulerAngles = new Vector3(0, angle, 0);

            if (newItemCount != this.itemCount)
            {
                this.itemCount = newItemCount;

                // Index 0 is the template arrow, so it is kept and only the clones are destroyed.
                for (var i = 1; i < this.items.Count; i++)
                {
                    Destroy(this.items[i]);
                }

                this.items.Clear();

                items.Add(this.arrowGameObject);

                arrowGameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1, 1, 1, newRatio));

                // Clone i sits i+1 units ahead with alpha ratio*(i+1); for three clones that is
                // 1/3, 2/3 and 1, so the line grows more opaque toward the end entity.
                for (var i = 0; i < newItemCount; i++)
                {
                    var itemGameObject = arrowGameObject.InstantiateGameObject(
                        string.Format("Arrow{0}", i + 1),
                        transform,
                        false);
                    var itemTransform = itemGameObject.GetComponent<Transform>();
                    itemTransform.localPosition = new Vector3(0, 0, (i + 1) * WorldUnitPerItem);

                    itemGameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1, 1, 1, newRatio * (i + 1)));

                    this.items.Add(itemGameObject);
                }
            }

            // Counts Update calls, not time, so the step rate follows the frame rate; the index
            // wraps back to the template once it passes the last clone.
            animatedArrowCounter++;
            if (animatedArrowCounter % AnimatedArrowFrequency == 0)
            {
                animatedArrowIndex++;
                if (animatedArrowIndex >= items.Count)
                {
                    animatedArrowIndex = 0;
                }

                animatedArrowGameObject.transform.localPosition = items[animatedArrowIndex].transform.localPosition;
            }
        }
    }
}
