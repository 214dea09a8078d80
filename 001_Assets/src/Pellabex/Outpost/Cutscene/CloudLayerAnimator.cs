/*
 * Scrolls three layers of cloud transforms sideways each frame and wraps each cloud back to its
 * layer's start x when it passes the layer's min bound. It also turns every cloud to share the
 * target camera's orientation. A global modifier scales every layer's speed, so all layers slow
 * down together.
 */
using System;
using UnityEngine;

namespace Pellabex.Outpost.Cutscene
{
    public class CloudLayerAnimator : MonoBehaviour
    {
        [SerializeField] private CloudLayer layer0;
        [SerializeField] private CloudLayer layer1;
        [SerializeField] private CloudLayer layer2;
        [SerializeField] private Camera targetCamera;
        [Range(0f, 1f), SerializeField] private float globalSpeedModifier = 1f;
        
        private void Update()
        {
            UpdateLayer(layer0);
            UpdateLayer(layer1);
            UpdateLayer(layer2);
        }

        private void UpdateLayer(CloudLayer layer)
        {
            for (int i = 0; i < layer.clouds.Length; i++)
            {
                Transform cloud = layer.clouds[i];
                Vector3 localPosition = cloud.localPosition;
                // Movement is in local units per second: speed -2 with modifier 0.5 moves x by
                // -0.02 on a 0.02 s frame.
                localPosition.x += layer.speed * globalSpeedModifier * Time.deltaTime;
                
                // Zero speed matches neither check, so clouds in such a layer never wrap.
                if (layer.speed < 0f && localPosition.x < layer.min)
                {
                    localPosition.x = layer.start;
                }

                if (layer.speed > 0f && localPosition.x > layer.min)
                {
                    localPosition.x = layer.start;
                }

                cloud.localPosition = localPosition;

                LookAtCamera(cloud);
            }
        }

        private void LookAtCamera(Transform source)
        {
            Quaternion cameraRotation = targetCamera.transform.rotation;

            source.LookAt(source.position + cameraRotation * new Vector3(0, 0, 1),
                cameraRotation * new Vector3(0, 1, 0));
        }
    }

    [Serializable]
    public class CloudLayer
    {
        public Transform[] clouds;
        public float speed;
        public float distance;
        public float min;
        public float start;
    }
}
