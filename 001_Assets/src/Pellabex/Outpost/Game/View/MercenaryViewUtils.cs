using System.Collections.Generic;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// Builds the pieces of a mercenary from the "mercenaries" and "weapons" asset bundles: the class model with the
    /// animator of its use (menu renders or the battle), the optional secondary animator that carries the weapon through
    /// some menu animations, and the weapon models at the hand locators. A missing asset gives an empty stand-in
    /// object of the same name (with its Animator for a model), so the views that use them keep working.
    /// </summary>
    public static class MercenaryViewUtils
    {
        public const string MercenariesBundleName = "mercenaries";
        public const string WeaponsBundleName = "weapons";
        public const string MercenariesRootFolder = "Assets/Outpost/Mercenaries";
        public const string RightHandLocator = "weapon_locator_r";
        public const string LeftHandLocator = "weapon_locator_l";

        // Paths ///////////////////////////////////////////////////////////////////////////////////////////////////////

        public static string MercenaryPrefabPath(string prefabId) => $"{MercenariesRootFolder}/{prefabId}/{prefabId}.prefab";

        /// <summary>
        /// Sits next to the class prefab, e.g. prefabId "archer" gives
        /// "Assets/Outpost/Mercenaries/archer/archer_secondary.prefab".
        /// </summary>
        public static string SecondaryAnimatorPrefabPath(string prefabId) => $"{MercenariesRootFolder}/{prefabId}/{prefabId}_secondary.prefab";

        /// <summary>
        /// The menu and battle controllers share one numbering, e.g. type 2 gives
        /// "mercenary_menu_2" and "mercenary_game_2".
        /// </summary>
        public static string MenuAnimatorControllerPath(int specialAnimatorType) => $"{MercenariesRootFolder}/Animations/mercenary_menu_{specialAnimatorType}.overrideController";

        public static string GameAnimatorControllerPath(int specialAnimatorType) => $"{MercenariesRootFolder}/Animations/mercenary_game_{specialAnimatorType}.overrideController";

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// The class model for menu renders (RenderTextureRenderer), with the menu animator of its special weapon type.
        /// </summary>
        public static GameObject CreateMenuAsset(string prefabId, Transform parent, int specialAnimatorType)
        {
            return CreateAsset(prefabId, parent, MenuAnimatorControllerPath(specialAnimatorType));
        }

        /// <summary>
        /// The class model for the battle (MercenaryView), with the battle animator of its special weapon type.
        /// </summary>
        public static GameObject CreateGameAsset(string prefabId, Transform parent, int specialAnimatorType)
        {
            return CreateAsset(prefabId, parent, GameAnimatorControllerPath(specialAnimatorType));
        }

        /// <summary>
        /// The secondary animator of a class (null for a class without one); it reports the end of its animation through
        /// its SecondaryAnimatorListener.
        /// </summary>
        public static Animator CreateSecondaryAnimator(string prefabId, Transform parent)
        {
            // Unlike the class model, a missing secondary prefab is expected: it returns null and
            // logs nothing.
            GameObject prefab = AssetManager.LoadFromBundleAndPath<GameObject>(MercenariesBundleName, SecondaryAnimatorPrefabPath(prefabId));
            if (prefab == null)
            {
                return null;
            }

            GameObject instance = UnityObjectUtils.InstantiateGameObject(prefab, $"{prefabId}_secondary", parent, false);
            // Placed at the parent's origin whatever offset the prefab root was saved with.
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;

            // Both components are added when the prefab lacks them, so every secondary instance
            // can report the end of its animation.
            Animator animator = GetOrAddComponent<Animator>(instance);
            GetOrAddComponent<SecondaryAnimatorListener>(instance);

            return animator;
        }

        /// <summary>
        /// Puts the weapon's model in the mercenary's hand (both hands for a two-handed weapon) and returns the models.
        /// </summary>
        public static List<GameObject> CreateWeapons(CMWeapon cmWeapon, GameObject mercenary)
        {
            var weapons = new List<GameObject>();
            // Always returns a list, never null; bad input gives it empty.
            if (cmWeapon == null || string.IsNullOrEmpty(cmWeapon.PrefabId) || mercenary == null)
            {
                return weapons;
            }

            // The trimmed id names both asset paths and the instances.
            string weaponId = cmWeapon.PrefabId.Trim();
            GameObject prefab = AssetManager.LoadFromBundleAndPath(WeaponsBundleName, WeaponsPathUtils.WeaponFBXPath(weaponId));
            if (prefab == null)
            {
                prefab = AssetManager.LoadFromBundleAndPath(WeaponsBundleName, WeaponsPathUtils.WeaponPrefabPath(weaponId));
            }

            // One model per locator, so a two-handed weapon gives two models.
            foreach (Transform locator in GetWeaponLocators(cmWeapon, mercenary.transform))
            {
                GameObject weapon;
                if (prefab != null)
                {
                    weapon = UnityObjectUtils.InstantiateGameObject(prefab, weaponId, locator, false);
                }
                else
                {
                    weapon = new GameObject(weaponId);
                    weapon.transform.SetParent(locator, false);
                }

                // Scale is reset too, overriding the prefab root's own scale, so the model follows
                // the locator exactly.
                weapon.transform.localPosition = Vector3.zero;
                weapon.transform.localRotation = Quaternion.identity;
                weapon.transform.localScale = Vector3.one;

                weapons.Add(weapon);
            }

            return weapons;
        }

        /// <summary>
        /// The locators a weapon is held at: the weapon's own locator (else the right hand), and the left hand too for a
        /// weapon held in both hands. A model without locators holds its weapons at its root.
        /// </summary>
        public static List<Transform> GetWeaponLocators(CMWeapon cmWeapon, Transform mercenary)
        {
            var locators = new List<Transform>();

            // A null or empty locator name means the right hand.
            string locatorName = string.IsNullOrEmpty(cmWeapon.WeaponLocator) ? RightHandLocator : cmWeapon.WeaponLocator;
            Transform locator = mercenary.FindRecursive(locatorName);
            // Falling back to the root means the list always holds at least one entry. cmWeapon
            // and mercenary must not be null; nothing here checks them.
            locators.Add(locator != null ? locator : mercenary);

            // Exact, case-sensitive match; any other value gives one locator. Both entries can be
            // the root, stacking two models there.
            if (cmWeapon.Handedness == "both")
            {
                Transform leftLocator = mercenary.FindRecursive(LeftHandLocator);
                locators.Add(leftLocator != null ? leftLocator : mercenary);
            }

            return locators;
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private static GameObject CreateAsset(string prefabId, Transform parent, string animatorControllerPath)
        {
            GameObject prefab = AssetManager.LoadFromBundleAndPath<GameObject>(MercenariesBundleName, MercenaryPrefabPath(prefabId));

            GameObject instance;
            if (prefab != null)
            {
                instance = UnityObjectUtils.InstantiateGameObject(prefab, prefabId, parent, false);
            }
            else
            {
                Debug.LogWarning($"[MercenaryViewUtils.CreateAsset] missing mercenary model {prefabId}");
                instance = new GameObject(prefabId);
                instance.transform.SetParent(parent, false);
            }

            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;

            Animator animator = GetOrAddComponent<Animator>(instance);
            var animatorController = AssetManager.LoadFromBundleAndPath<RuntimeAnimatorController>(MercenariesBundleName, animatorControllerPath);
            if (animatorController != null)
            {
                animator.runtimeAnimatorController = animatorController;
            }

            return instance;
        }

        private static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }

            return component;
        }
    }
}
