using System.Collections.Generic;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Graphics;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Animation;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Light = UnityEngine.Light;

namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// Renders a mercenary, reward or particle preview with its own camera into a RenderTexture
    /// shown by a RawImage.
    /// </summary>
    public class RenderTextureRenderer : MonoBehaviour
    {
        /// <summary>
        /// Shared prefab cache. Whichever of the two loaders runs first fills it, and the other
        /// then reuses it.
        /// </summary>
        private static GameObject renderTextureRendererPrefabGameObject;

        [SerializeField]
        private UnityEngine.Camera camera;

        [SerializeField]
        private Transform targetContainer;

        [SerializeField]
        private GameObject victoryPlinth;

        [SerializeField]
        private GameObject plinth;

        [SerializeField]
        private ParticleSystem victoryParticles;

        [SerializeField]
        private Transform cameraContainer;

        [SerializeField]
        private Light directionalLight;

        [SerializeField]
        private GameObject banner;

        /// <summary>
        /// Slot counter shared by all instances and never decremented when one is destroyed.
        /// </summary>
        private static int instanceCount;

        private RenderTexture renderTexture;
        private RawImage targetRawImage;

        private GameObject mercenaryGameObject;
        private GameObject rewardGameObject;
        private ShakeModifier shakeModifier;
        private Animator secondaryAnimator;
        private List<GameObject> weapons;
        private Transform weaponMainParent;

        private Vector3 currentDragPosition;
        private float targetDelta;
        private bool dragging;
        private float vel;

        public void Init(RenderViewSettings settings)
        {
            // 16-bit depth. MSAA is kept at least 1 because QualitySettings.antiAliasing can be 0,
            // which is not a valid sample count.
            var renderTextureDescriptor = new RenderTextureDescriptor(
                settings.Width, 
                settings.Height, 
                RenderTextureFormat.ARGB32, 
                16)
            {
                msaaSamples = Mathf.Max(QualitySettings.antiAliasing, 1),
                autoGenerateMips = false,
                useMipMap = false
            };

            renderTexture = new RenderTexture(renderTextureDescriptor);
            renderTexture.antiAliasing = QualitySettings.antiAliasing;

            targetRawImage = settings.RawImage;
            targetRawImage.texture = renderTexture;

            // Slots cycle 1 to 20, then 0. The 21st Init lands at x = 0, and the 22nd shares x =
            // 10 with the first, so renderers alive at the same time can overlap.
            instanceCount++;
            if (instanceCount > 20)
            {
                instanceCount = 0;
            }

            // Slots are 10 units apart along X.
            transform.position = new Vector3(instanceCount * 10, 0, 0);

            camera.targetTexture = renderTexture;
            camera.fieldOfView = settings.CameraFieldOfView;
            camera.orthographic = settings.CameraOrthographic;
            camera.orthographicSize = settings.CameraOrthographicSize;

            targetContainer.localPosition = settings.TargetPosition;
            targetContainer.localEulerAngles = settings.TargetEulerAngles;
            targetContainer.localScale = settings.TargetLocalScale;

            cameraContainer.localPosition = settings.CameraPosition;
            cameraContainer.localEulerAngles = settings.CameraEulerAngles;
            // RenderSettings.ambientLight is global, so the latest Init sets the ambient light for
            // the whole scene.
            RenderSettings.ambientLight = settings.AmbientColor;
            // The camera rests at its container's origin. Shake offsets it from there, and
            // StopShake puts it back.
            camera.transform.localPosition = Vector3.zero;

            directionalLight.transform.localEulerAngles = settings.DirectionalLightEulerAngles;

            shakeModifier = GetComponentInChildren<ShakeModifier>();
            // Binds the shake to this camera, then leaves it idle until Shake is called.
            shakeModifier.Enable(camera);
            shakeModifier.Stop();

            victoryParticles.gameObject.SetActive(settings.WithConfetti);
            plinth.SetActive(settings.WithPlinth);
            victoryPlinth.SetActive(settings.WithVictoryPlinth);
            banner.SetActive(settings.WithBanner);
        }

        /// <summary>
        /// Replaces any earlier mercenary and secondary animator before building the new one.
        /// </summary>
        private void InitWithCMClass(CMClass cMClass, RenderViewSettings settings)
        {
            if (mercenaryGameObject != null)
            {
                Destroy(mercenaryGameObject);
            }

            if (secondaryAnimator != null)
            {
                Destroy(secondaryAnimator.gameObject);
            }

            GameObject mercenary = MercenaryViewUtils.CreateMenuAsset(cMClass.PrefabId, targetContainer, cMClass.SpecialWeapon.SpecialAnimatorType);
            secondaryAnimator = MercenaryViewUtils.CreateSecondaryAnimator(cMClass.PrefabId, targetContainer);
            this.mercenaryGameObject = mercenary;
            this.mercenaryGameObject.AddComponent<MercenaryAnimationMockEventHandler>();
            mercenary.transform.localScale = Vector3.one;
            mercenary.transform.localRotation = Quaternion.identity;

            weapons = MercenaryViewUtils.CreateWeapons(cMClass.Weapon, mercenary);
            // Runs after CreateWeapons so the new weapons move to layer 12 as well.
            mercenary.SetLayerRecursive(12);

            var meshRenderers = mercenary.GetComponentsInChildren<Renderer>();
            foreach (var meshRenderer in meshRenderers)
            {
                // Renderer.material returns a per-renderer copy, so the shader swap leaves the
                // shared material asset untouched.
                var material = meshRenderer.material;
                material.shader = AssetManager.LoadFromBundleAndPath<Shader>("initial", "Assets/Outpost/Shaders/Character/MercenaryMeta.shader");
                material.EnableKeyword(ShaderKeywords.PixelLight);
                material.SetFloat(ShaderProperties.UsePixelLight, 1);
                material.SetFloat(ShaderProperties.OutlineThickness, 0);
            }
            // The scale must be written into settings before Init, which applies TargetLocalScale
            // to the container.
            float size = cMClass.UICameraSize;
            settings.TargetLocalScale = new Vector3(size, size, size);

            Init(settings);
        }

        private void InitWithCMReward(CMReward cMreward, RenderViewSettings settings)
        {
            victoryPlinth.SetActive(false);

            var prefab = AssetManager.GetObject<GameObject>(cMreward.PrefabId);

            rewardGameObject = UnityObjectUtils.InstantiateGameObject(prefab, prefab.gameObject.name, targetContainer);

            Init(settings);
        }


        private void InitWithParticleSystem(GameObject particles,
                                            RenderViewSettings settings,
                                            bool withVictoryPlinth = false)
        {
            victoryPlinth.SetActive(withVictoryPlinth);

            UnityObjectUtils.InstantiateGameObject(particles, particles.gameObject.name, targetContainer);

            Init(settings);
        }

        private void OnDestroy()
        {
            renderTexture.Release();
        }

        public void TriggerRewardTapAnimation()
        {
            if (rewardGameObject != null)
            {
                rewardGameObject.GetComponent<Animator>().SetTrigger("Tap");
            }
        }

        public void TriggerMercenaryTapAnimation()
        {
            TriggerMercenaryAnimation(AnimatorParameters.Tap, "menu_tap");
        }

        public void TriggerMercenaryUpgradeAnimation()
        {
            TriggerMercenaryAnimation(AnimatorParameters.Victory, "victory");
        }

        public void TriggerGameResultVictoryAnimation()
        {
            victoryParticles.gameObject.SetActive(true);

            TriggerMercenaryAnimation(AnimatorParameters.Victory, "victory");
        }

        public void TriggerGameResultDefeatAnimation()
        {
            TriggerMercenaryAnimation(AnimatorParameters.Defeat, "defeat");
        }

        private void TriggerMercenaryAnimation(int animatorParameterId, string secondaryAnimationClipName)
        {
            if (mercenaryGameObject != null)
            {
                var mainAnimator = mercenaryGameObject.GetComponent<Animator>();
                // Only starts from idle and outside a transition, so a trigger during another
                // animation is dropped.
                if (!mainAnimator.GetCurrentAnimatorStateInfo(0).IsName("idle") || mainAnimator.IsInTransition(0))
                {
                    return;
                }

                mainAnimator.SetTrigger(animatorParameterId);
            }
            else
            {
                return;
            }

            // When the secondary animator overrides this clip, the first weapon moves under it for
            // the animation and returns in OnAnimationComplete.
            if (secondaryAnimator != null && secondaryAnimator.IsOverriden(secondaryAnimationClipName))
            {
                GameObject weapon = weapons[0];
                weaponMainParent = weapon.transform.parent;
                weapon.transform.SetParent(secondaryAnimator.transform, false);
                // Paired with the removal in OnAnimationComplete.
                secondaryAnimator.GetComponent<SecondaryAnimatorListener>().AnimationComplete +=
                    OnAnimationComplete;
                secondaryAnimator.SetTrigger(animatorParameterId);
            }
        }

        private void OnAnimationComplete()
        {
            secondaryAnimator.GetComponent<SecondaryAnimatorListener>().AnimationComplete -=
                OnAnimationComplete;
            GameObject weapon = weapons[0];
            // worldPositionStays is false and the local pose is zeroed, so the weapon sits back at
            // its original mount.
            weapon.transform.SetParent(weaponMainParent, false);

            weapon.transform.localPosition = Vector3.zero;
            weapon.transform.localRotation = Quaternion.identity;
        }

        public void Shake(float amplitude,
                          float distance = 0,
                          ShakeMode mode = ShakeMode.Auto,
                          float fallOff = 0.9f)
        {
            shakeModifier.FallOff = fallOff;
            shakeModifier.Shake(amplitude, distance, mode);
        }

        public void StopShake()
        {
            shakeModifier.Stop();
            camera.transform.localPosition = Vector3.zero;
        }

        public void BeginDrag()
        {
            dragging = true;
            GetTouchPosition();
        }

        private void GetTouchPosition()
        {
            // Needs at least one touch, because GetTouch(0) throws when Input.touchCount is 0.
            currentDragPosition = UnityEngine.Input.GetTouch(0).position;
        }

        public void Update()
        {
            if (dragging)
            {
                var oldTouchPosition = currentDragPosition;

                GetTouchPosition();

                // A rightward drag gives a negative delta. The 0.3 scales pixels to degrees, so a
                // 10 px move gives 3.
                targetDelta = oldTouchPosition.x - currentDragPosition.x;
                targetDelta *= 0.3f;
            }

            // Each frame keeps 90%, so 3 becomes 2.7 this frame, then 2.43 after release. Spin and
            // decay are per frame, not per second.
            targetDelta = Mathf.Lerp(targetDelta, 0, 0.1f);
            targetContainer.Rotate(Vector3.up, targetDelta);

            // The shake advances only from this Update, and only while active.
            if (shakeModifier.Active)
            {
                shakeModifier.UpdateAll(Vector3.zero);
            }
        }

        public void EndDrag()
        {
            dragging = false;
        }

        public static RenderTextureRenderer CreateMercenaryRenderer(CMClass cMClass,
                                                                    RawImage targetImage,
                                                                    int width,
                                                                    int height,
                                                                    float rotation,
                                                                    bool withPlinth = true)
        {
            var settings = new RenderViewSettings(width, height, targetImage)
            {
                TargetEulerAngles = new Vector3(0, rotation, 0),
                DirectionalLightEulerAngles = new Vector3(22.3f, -45f, 9.23f),
                WithPlinth = withPlinth,
                WithConfetti = false,
                WithBanner = false,
                WithVictoryPlinth = false
            };

            var renderer = CreateRenderTextureRenderer();

            renderer.InitWithCMClass(cMClass, settings);
            return renderer;
        }

        public static RenderTextureRenderer CreateVictoryMercenaryRenderer(CMClass cMClass,
                                                                           RawImage targetImage,
                                                                           int width,
                                                                           int height,
                                                                           float rotation,
                                                                           bool withLight = true,
                                                                           bool leftOrientation = true)
        {
            // This path loads through UnityObjectUtils.LoadPrefab, not the asset bundle, but it
            // fills the same cache.
            if (renderTextureRendererPrefabGameObject == null)
            {
                renderTextureRendererPrefabGameObject =
                    UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Graphics/RenderTextureRenderer",
                                                            false);
            }

            var renderer = UnityObjectUtils.InstantiateGameObjectWithComponent<RenderTextureRenderer>(renderTextureRendererPrefabGameObject,
                "RenderTextureRenderer",
                null);

            // With the light on, ambient is white. Without it, ambient is dimmed to 0.74 grey.
            var ambientLightColour = withLight ? Color.white : new Color(0.74f, 0.74f, 0.74f, 1);
            var cameraPosition = leftOrientation
                ? new Vector3(-0.01f, 0.35f, -3.04f)
                : new Vector3(0.00f, 0.35f, -3.04f);

            var cameraRotation = leftOrientation
                ? new Vector3(-2.5f, 5.49f, 0f)
                : new Vector3(-2.5f, 0f, 0f);
                    
            var settings = new RenderViewSettings(width, height, targetImage)
            {
                TargetEulerAngles = new Vector3(0, rotation, 0),
                CameraPosition = cameraPosition,
                CameraEulerAngles = cameraRotation,
                CameraFieldOfView = 25,
                AmbientColor = ambientLightColour,
                WithBanner = true,
                WithVictoryPlinth = true,
                WithConfetti = true
            };
            // Init sets only the light's angles, never its active state, so this choice survives
            // InitWithCMClass.
            renderer.directionalLight.gameObject.SetActive(withLight);
            renderer.InitWithCMClass(cMClass, settings);


            return renderer;
        }

        public static RenderTextureRenderer CreateLoserMercenaryRenderer(CMClass cMClass,
                                                                         RawImage targetImage,
                                                                         int width,
                                                                         int height,
                                                                         int rotation)
        {
            // Same as the standard mercenary renderer with a plinth. The int rotation widens to
            // float.
            return CreateMercenaryRenderer(cMClass, targetImage, width, height, rotation, true);
        }

        public static RenderTextureRenderer CreateRewardRenderer(CMReward cMReward,
                                                                 RawImage targetImage,
                                                                 int width,
                                                                 int height)
        {
            // The camera is orthographic, so the field of view has no effect unless orthographic
            // is turned off.
            var settings = new RenderViewSettings(width, height, targetImage)
            {
                CameraOrthographic = true,
                CameraOrthographicSize = 1.1f,
                CameraFieldOfView = 35,
                TargetPosition = new Vector3(0, 0, -1.75f),
                TargetEulerAngles = new Vector3(0, 20, 0)
            };

            var renderer = CreateRenderTextureRenderer();

            renderer.InitWithCMReward(cMReward, settings);

            return renderer;
        }

        public static RenderTextureRenderer CreateParticleRenderer(GameObject particles, RawImage targetImage)
        {
            // Full-screen size, so each call allocates a render texture as large as the screen.
            var settings = new RenderViewSettings(Screen.width, Screen.height, targetImage);

            var renderer = CreateRenderTextureRenderer();

            renderer.InitWithParticleSystem(particles, settings);

            return renderer;
        }

        public static RenderTextureRenderer AddParticlesToRenderer(GameObject particles,
                                                                   RenderTextureRenderer renderTextureRenderer)
        {
            // Adds to the existing target container without running Init again, so the camera and
            // texture are kept.
            UnityObjectUtils.InstantiateGameObject(particles,
                particles.gameObject.name,
                renderTextureRenderer.targetContainer);

            return renderTextureRenderer;
        }


        /// <summary>
        /// Instantiated with no parent, at the scene root. Init later moves it to its slot.
        /// </summary>
        private static RenderTextureRenderer CreateRenderTextureRenderer()
        {
            if (renderTextureRendererPrefabGameObject == null)
            {
                renderTextureRendererPrefabGameObject = AssetManager.LoadFromBundleAndPath<GameObject>("initial", "Assets/Outpost/Prefabs/RenderTextureRenderer.prefab");
            }

            var renderer = UnityObjectUtils.InstantiateGameObjectWithComponent<RenderTextureRenderer>(
                renderTextureRendererPrefabGameObject,
                "RenderTextureRenderer",
                null);

            return renderer;
        }
    }
}
