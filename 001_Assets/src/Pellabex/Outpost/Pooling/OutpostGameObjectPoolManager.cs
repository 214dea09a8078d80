/*
 * Keeps per-type pools of view prefabs. Game types are registered with their paths and sizes when
 * Game becomes active, and removed again on Main. Each type gets settings, an idle list and a
 * container object under the world or canvas pool root; AddType and RemoveType change all three
 * maps together. Get takes the front idle instance or instantiates one. Return deactivates and
 * appends the instance, or disposes it once MaxSize idle items exist. The reset setting decides at
 * which point Reset runs.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using SceneManager = Pellabex.Parzival.Scenes.SceneManager;

namespace Pellabex.Outpost.Pooling
{
    /// <summary>
    /// Per-type settings: when Reset runs, how many inactive instances AddType preloads, the idle
    /// count at which Return disposes instead, the prefab path, and whether the container sits
    /// under the canvas root.
    /// </summary>
    public class GameObjectPoolTypeSettings
    {
        public GameObjectPoolTypeSettings(PoolableResetType resetType, uint initialSize, uint maxSize, string path, bool isUI)
        {
            ResetType = resetType;
            InitialSize = initialSize;
            MaxSize = maxSize;
            Path = path;
            IsUI = isUI;
        }

        public PoolableResetType ResetType { get; }

        public uint InitialSize { get; }

        public uint MaxSize { get; }

        public string Path { get; }

        public bool IsUI { get; }
    }

    public class OutpostGameObjectPoolManager : MonoBehaviour
    {
        [SerializeField]
        private Transform poolTransform;

        [SerializeField]
        private Transform poolCanvasTransform;

        /// <summary>
        /// Holds whichever instance ran Awake last.
        /// </summary>
        public static OutpostGameObjectPoolManager Instance { get; private set; }

        /// <summary>
        /// Keyed by exact runtime type; Return looks up item.GetType(), so an instance of a
        /// subclass of a registered type is not recognised.
        /// </summary>
        private readonly Dictionary<Type, GameObjectPoolTypeSettings> typeSettingMap = new Dictionary<Type, GameObjectPoolTypeSettings>();
        /// <summary>
        /// Idle, inactive instances per type; Get removes from the front and Return appends, so the
        /// oldest idle item is reused first.
        /// </summary>
        private readonly Dictionary<Type, List<IPoolable>> itemMap = new Dictionary<Type, List<IPoolable>>();
        /// <summary>
        /// Destroying a type's container in RemoveType also destroys every instance still parented
        /// under it.
        /// </summary>
        private readonly Dictionary<Type, GameObject> typeContainerGameObjects = new Dictionary<Type, GameObject>();

        private void Awake()
        {
            Instance = this;

            SceneManager.ActiveSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private void SceneManagerOnActiveSceneChanged(UnityEngine.SceneManagement.Scene sourceScene, UnityEngine.SceneManagement.Scene targetScene)
        {
            // Do preload and types depending on scene
            switch (targetScene.buildIndex)
            {
                // Main
                case (int) OutpostScene.Main:
                    // RemoveType returns early for unregistered types, so this also works when no
                    // game was loaded beforehand.
                    RemoveType<Game.View.SupplyItemView>();
                    RemoveType<Game.View.UI.EnergyUpdateView>();
                    RemoveType<Game.View.UI.FragItemView>();
                    RemoveType<Game.View.CrateStatusView>();
                    RemoveType<Game.View.TurretStatusView>();
                    RemoveType<Game.View.ItemStatusView>();
                    RemoveType<Game.View.UI.TutorialPopupBoxView>();
                    break;

                // Game
                case (int) OutpostScene.Game:
                    // AddType ignores types it already knows, with a warning. Preloading for these
                    // settings totals 10 + 50 + 5 + 30 + 30 + 30 + 30 = 185 inactive instances.
                    AddType<Game.View.SupplyItemView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 10, 20, "Prefabs/Mock/MockSupplyItem", false));
                    AddType<Game.View.UI.EnergyUpdateView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 50, 99, "Prefabs/BattleUI/Universal/EnergyUpdate", true));
                    AddType<Game.View.UI.FragItemView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 5, 10, "Prefabs/BattleUI/Universal/ListItemFrag", true));
                    AddType<Game.View.CrateStatusView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 30, 50, "Prefabs/BattleUI/Universal/CrateStatus", true));
                    AddType<Game.View.ItemStatusView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 30, 50, "Prefabs/BattleUI/Universal/ItemStatus", true));
                    AddType<Game.View.UI.TutorialPopupBoxView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 30, 50, "Prefabs/BattleUI/Universal/TutorialPopupBox", true));
                    AddType<Game.View.TurretStatusView>(new GameObjectPoolTypeSettings(PoolableResetType.ResetOnGet, 30, 30, "Prefabs/BattleUI/Universal/TurretStatus", true));
                    break;
            }
        }

        /// <summary>
        /// Registers the type in all three maps and then preloads InitialSize inactive instances; a
        /// second call for a known type keeps the first settings.
        /// </summary>
        public void AddType<T>(GameObjectPoolTypeSettings gameObjectPoolTypeSettings) where T : Component, IPoolable
        {
            var type = typeof(T);
            if (typeSettingMap.ContainsKey(type))
            {
                Debug.LogWarning($"OutpostPoolManager.AddType type {type.FullName} was already added");
                return;
            }

            var list = new List<IPoolable>();
            typeSettingMap.Add(type, gameObjectPoolTypeSettings);
            itemMap.Add(type, list);

            // The container is named after the type, and UI containers get a RectTransform before
            // being parented under the canvas pool root.
            var typeGameObject = new GameObject($"[{type.FullName}]");
            if (gameObjectPoolTypeSettings.IsUI)
            {
                typeGameObject.AddComponent<RectTransform>();
            }
            typeGameObject.transform.SetParent(gameObjectPoolTypeSettings.IsUI ? poolCanvasTransform : poolTransform);
            typeContainerGameObjects.Add(type, typeGameObject);
            
            // Pool<T> works inside this loop only because the type was registered just above.
            // ResetOnPool types are reset at preload, while ResetOnGet types wait until Get.
            for (var i = 0; i < gameObjectPoolTypeSettings.InitialSize; ++i)
            {
                var instance = Pool<T>();
                if (gameObjectPoolTypeSettings.ResetType == PoolableResetType.ResetOnPool)
                {
                    instance.Reset();
                }

                list.Add(instance);
            }
        }

        /// <summary>
        /// Forgets the type and destroys its container along with everything under it. Instances
        /// handed out are not tracked, and a later Return for one of them does nothing.
        /// </summary>
        public void RemoveType<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return;
            }

            var type = typeof(T);

            typeSettingMap.Remove(type);
            itemMap.Remove(type);
            Destroy(typeContainerGameObjects[type]);
            typeContainerGameObjects.Remove(type);
        }

        /// <summary>
        /// Empties the idle list and destroys the container's children but keeps the type
        /// registered, so later Gets instantiate fresh objects.
        /// </summary>
        public void ClearType<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return;
            }

            var type = typeof(T);

            var list = itemMap[type];
            list.Clear();
            typeContainerGameObjects[type].UnityObjectDestroyGameObjectChildren();
        }

        /// <summary>
        /// Instantiates the prefab at Path under the type's container without adding it to the idle
        /// list; the name suffix is the container's child count, so the first object gets _0.
        /// </summary>
        public T Create<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return null;
            }

            var type = typeof(T);

            var gameObjectPoolTypeSettings = typeSettingMap[type];
            var parentTransform = typeContainerGameObjects[type].transform;
            return UnityObjectUtils.InstantiateGameObjectWithComponent<T>(gameObjectPoolTypeSettings.Path, $"{type.FullName}_{parentTransform.childCount}", parentTransform, false, true);
        }

        /// <summary>
        /// Used for preloading: creates an instance and deactivates it, or passes on null for an
        /// unregistered type.
        /// </summary>
        public T Pool<T>() where T : Component, IPoolable
        {
            var instance = Create<T>();
            instance?.gameObject.SetActive(false);

            return instance;
        }

        /// <summary>
        /// Unregistered types give null. MaxSize never limits Get, because an empty list just leads
        /// to a new instance; ResetOnGet types are reset before the object is activated.
        /// </summary>
        public T Get<T>() where T : Component, IPoolable
        {
            if (!CheckType<T>())
            {
                return null;
            }

            var type = typeof(T);

            var resetType = typeSettingMap[type].ResetType;

            var list = itemMap[type];
            IPoolable instance;
            if (list.Count > 0)
            {
                instance = list[0];
                list.RemoveAt(0);
            }
            else
            {
                instance = Create<T>();
            }

            if (resetType == PoolableResetType.ResetOnGet)
            {
                instance.Reset();
            }

            (instance as Component)?.gameObject.SetActive(true);

            return instance as T;
        }

        /// <summary>
        /// Items whose exact type is unregistered are ignored rather than destroyed. With MaxSize
        /// 10 and 10 idle items, the next returned item is disposed.
        /// </summary>
        public void Return(IPoolable item)
        {
            var type = item.GetType();

            if (!typeSettingMap.ContainsKey(type))
            {
                return;
            }

            if (!itemMap.ContainsKey(type))
            {
                return;
            }

            if (!typeContainerGameObjects.ContainsKey(type))
            {
                return;
            }

            var gameObjectPoolTypeSettings = typeSettingMap[type];
            var list = itemMap[type];
            if (list.Count >= gameObjectPoolTypeSettings.MaxSize)
            {
                item.Dispose();
                return;
            }

            if (gameObjectPoolTypeSettings.ResetType == PoolableResetType.ResetOnReturn)
            {
                item.Reset();
            }

            // UI views are only deactivated and keep their current parent; other items move back
            // under the type container first, so RemoveType and ClearType destroy them with it.
            if (item is BaseUIView)
            {
                (item as Component)?.gameObject.SetActive(false);
            }
            else
            {
                (item as Component)?.transform.SetParent(typeContainerGameObjects[type].transform);
                (item as Component)?.gameObject.SetActive(false);
            }

            list.Add(item);
        }

        /// <summary>
        /// True only when the type has an entry in all three maps.
        /// </summary>
        private bool CheckType<T>()
        {
            var type = typeof(T);

            if (!typeSettingMap.ContainsKey(type))
            {
                return false;
            }

            if (!itemMap.ContainsKey(type))
            {
                return false;
            }

            if (!typeContainerGameObjects.ContainsKey(type))
            {
                return false;
            }

            return true;
        }
    }
}
