/*
 * Slides a light through world space so its cookie texture appears to scroll, and wraps it back
 * once it has moved farther than one cookie size from its start. Start runs once, capturing the
 * start position and turning the chosen direction from the light's local axes into a fixed world
 * vector. Later changes to the direction or to the light's rotation therefore do not alter the
 * scroll. Update does nothing while the light has no cookie.
 */
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    [RequireComponent(typeof(Light))]
    public class ScrollingLightCookie : MonoBehaviour
    {
        public enum ScrollDirection
        {
            Left,
            Right,
            Forward,
            Backward
        };

        [SerializeField]
        private ScrollDirection scrollDirection;
        [SerializeField]
        private float scrollSpeed;

        private Light targetLight;

        /// <summary>
        /// Maps each direction to a unit axis in the light's local space: Left is +X, Right is -X,
        /// Forward is +Y and Backward is -Y.
        /// </summary>
        private Vector3 GetScrollVector
        {
            get
            {
                Vector3 scrollVector = Vector3.zero;
                switch (scrollDirection)
                {
                    case ScrollDirection.Left:
                        scrollVector = new Vector3(1, 0, 0);
                        break;
                    case ScrollDirection.Right:
                        scrollVector = new Vector3(-1, 0, 0);
                        break;
                    case ScrollDirection.Forward:
                        scrollVector = new Vector3(0, 1, 0);
                        break;
                    case ScrollDirection.Backward:
                        scrollVector = new Vector3(0, -1, 0);
                        break;
                }

                return scrollVector;
            }
        }

        private Vector3 startPosition;
        private Vector3 scrollVector;
        private Vector3 transformDirection;

        private float sqrCookieSize;

        private Vector3 project;

        void Awake()
        {
            targetLight = GetComponent<Light>();
        }

        void Start()
        {
            startPosition = targetLight.transform.position;
            transformDirection = targetLight.transform.TransformDirection(GetScrollVector);
            scrollVector = transformDirection;
            // Kept squared so Update can compare it against sqrMagnitude without taking a square
            // root.
            sqrCookieSize = targetLight.cookieSize * targetLight.cookieSize;
        }

        // Update is called once per frame
        void Update()
        {
            if (targetLight.cookie == null)
            {
                return;
            }

            targetLight.transform.Translate(scrollVector * scrollSpeed * Time.deltaTime, Space.World);

            Vector3 offset = targetLight.transform.position - startPosition;
            // Wrap example: with cookieSize 10 and an offset magnitude of 10.5, dif is 0.5. The
            // light moves back to the start plus 0.5 along the scroll vector, carrying over the
            // overshoot.
            if (offset.sqrMagnitude > sqrCookieSize)
            {
                float dif = offset.magnitude - targetLight.cookieSize;
                targetLight.transform.position = startPosition + scrollVector * dif;
            }
        }
    }
}
