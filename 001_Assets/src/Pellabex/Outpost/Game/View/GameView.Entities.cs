/*
 * Creates, finds, shows and removes the Unity views that stand for game model entities, and drives
 * the storm area, tutorial markers, helicopter and scene lighting. The game raises EntityAdded and
 * EntityRemoved, which reach GameOnEntityAdded and GameOnEntityRemoved. These choose a view by
 * entity type and item type. Most views come from pools keyed by a prefab id, but mercenaries are
 * instantiated from a prefab and destroyed on removal. The entityViews dictionary is the shared
 * state, mapping each model entity to at most one view. The projectiles list is kept in step with
 * it for the per-frame tile marking in Update.
 */
namespace Pellabex.Outpost.Game.View
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Audio;
  using Pellabex.Outpost.Model;
  using Pellabex.Outpost.Model.Config;
  using Pellabex.Outpost.Pooling;
  using Levels;
  using Parzival.UnityObject;
  using Senso.Math;
  using Senso.Model;
  using Senso.Model.Config;
  using UI;
  using UnityEngine;

  public partial class GameView : MonoBehaviour
  {
    /// <summary>
    /// One view per entity; every add path checks this key first and logs a warning instead of
    /// replacing an existing view.
    /// </summary>
    private readonly Dictionary<Entity, EntityView> entityViews = new Dictionary<Entity, EntityView>();
    /// <summary>
    /// Holds only entities added through AddProjectileView and is pruned in RemoveEntity, so Update
    /// walks live projectiles without scanning all views.
    /// </summary>
    private readonly List<Senso.Model.Projectile> projectiles = new List<Senso.Model.Projectile>();

    #region Entities

    public EntityView GetEntityView(Entity entity)
    {
      if (entityViews.ContainsKey(entity))
      {
        return entityViews[entity];
      }

      return null;
    }

    /// <summary>
    /// Returns null both when the entity has no view and when its view is not of type T, so callers
    /// cannot tell the two cases apart.
    /// </summary>
    public T GetEntityView<T>(Entity entity) where T : EntityView
    {
      if (entityViews.ContainsKey(entity))
      {
        return entityViews[entity] as T;
      }

      return null;
    }

    public List<T> GetEntityViews<T>() where T : EntityView
    {
      List<T> views = new List<T>();
      foreach (EntityView entityView in entityViews.Values)
      {
        if (entityView is T)
        {
          views.Add(entityView as T);
        }
      }

      return views;
    }

    /// <summary>
    /// Linear scan over all views, so the cost grows with the number of entities; the
    /// null-conditional skips views that are not mercenaries.
    /// </summary>
    public MercenaryView GetMercenaryView(int mercenaryId)
    {
      foreach (EntityView entityView in entityViews.Values)
      {
        MercenaryView mercenaryView = entityView as MercenaryView;
        if (mercenaryView?.Mercenary.Id == mercenaryId)
        {
          return mercenaryView;
        }
      }

      return null;
    }

    public VehicleView GetVehicleView(int vehicleId)
    {
      foreach (EntityView entityView in entityViews.Values)
      {
        VehicleView vehicleView = entityView as VehicleView;
        if (vehicleView?.Entity.Id == vehicleId)
        {
          return vehicleView;
        }
      }

      return null;
    }

    /// <summary>
    /// Iterates over a copy because RemoveEntity deletes entries from entityViews; the final Clear
    /// drops anything a removal path left behind, for example when a removal only logged a warning.
    /// </summary>
    public void ClearEntityViews()
    {
      foreach (EntityView entityView in entityViews.Values.ToList())
      {
        RemoveEntity(entityView.Entity);
      }

      entityViews.Clear();
    }

    /// <summary>
    /// Same snapshot approach, limited to views of type T; the extra Remove is a no-op when
    /// RemoveEntity already took the entry out.
    /// </summary>
    public void ClearEntityViews<T>() where T : EntityView
    {
      List<EntityView> allTEntityViews = entityViews.Values.ToList();
      for (int i = allTEntityViews.Count - 1; i >= 0; i--)
      {
        EntityView entityView = allTEntityViews[i];
        if (entityView is T)
        {
          RemoveEntity(entityView.Entity);

          entityViews.Remove(entityView.Entity);
        }
      }
    }

    /// <summary>
    /// Mercenaries are destroyed outright, while other views go back to their pool through
    /// RemoveEntityView. Projectiles must also leave the projectiles list, and items must leave the
    /// tutorial popup manager so it no longer tracks them.
    /// </summary>
    private void RemoveEntity(Entity entity)
    {
      switch (entity.Type)
      {
        case EntityType.Mercenary:
          RemoveMercenaryView(entity as Senso.Model.Mercenary);
          break;
        case EntityType.Projectile:
          RemoveEntityView(entity);
          projectiles.Remove(entity as Senso.Model.Projectile);
          break;
        case EntityType.Item:
          GameTutorialPopupManager.RemoveItem(entity as Senso.Model.Item);
          RemoveEntityView(entity);
          break;
        default:
          RemoveEntityView(entity);
          break;
      }
    }

    /// <summary>
    /// Player mode uses the player visibility rules; every other user mode falls through to the
    /// observer and ghost rules.
    /// </summary>
    public void UpdateVisibility()
    {
      if (GameController.Instance.GameUserMode == GameUserMode.Player)
      {
        worldView.UpdatePlayerVisibility();
      }
      else
      {
        worldView.UpdateObserverAndGhostVisibility();
      }
    }

    /// <summary>
    /// Only views whose entity is still alive are shown, so dead mercenaries stay hidden; hiding
    /// below ignores the alive flag.
    /// </summary>
    public void ShowMercenaries()
    {
      foreach (EntityView entityView in entityViews.Values)
      {
        if (entityView.Entity.Alive)
        {
          MercenaryView mercenaryView = entityView as MercenaryView;
          if (!(entityView is MercenaryView))
          {
            continue;
          }

          mercenaryView.Show();
        }
      }
    }

    public void HideMercenaries()
    {
      foreach (EntityView entityView in entityViews.Values)
      {
        MercenaryView mercenaryView = entityView as MercenaryView;
        if (!(entityView is MercenaryView))
        {
          continue;
        }

        mercenaryView.Hide();
      }
    }

    /// <summary>
    /// Passes the hard flag straight to each mercenary view's ForceUpdate.
    /// </summary>
    public void UpdateMercenaries(bool hard)
    {
      foreach (EntityView entityView in entityViews.Values)
      {
        MercenaryView mercenaryView = entityView as MercenaryView;
        if (!(entityView is MercenaryView))
        {
          continue;
        }

        mercenaryView.ForceUpdate(hard);
      }
    }

    /// <summary>
    /// A winner index of 255 gives every living mercenary Draw. Otherwise a mercenary whose
    /// TeamIndex equals the winner gets Win and all others get Lose. For example, winner 2 gives
    /// team 2 Win and team 0 Lose. Dead mercenaries get no result.
    /// </summary>
    public void ProcessMercenaryGameEnd(int winnerTeamIndex)
    {
      foreach (EntityView entityView in entityViews.Values)
      {
        if (entityView.Entity.Alive)
        {
          MercenaryView mercenaryView = entityView as MercenaryView;
          if (mercenaryView != null)
          {
            if (winnerTeamIndex == 255)
            {
              mercenaryView.ProcessGameEnd(GameResult.Draw);
            }
            else
            {
              if (winnerTeamIndex == mercenaryView.Mercenary.TeamIndex)
              {
                mercenaryView.ProcessGameEnd(GameResult.Win);
              }
              else
              {
                mercenaryView.ProcessGameEnd(GameResult.Lose);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Entities without a view are ignored silently.
    /// </summary>
    public void SetEntityVisibility(Entity entity, bool visible)
    {
      if (entityViews.ContainsKey(entity))
      {
        if (visible)
        {
          entityViews[entity].Show();
        }
        else
        {
          entityViews[entity].Hide();
        }
      }
    }

    /// <summary>
    /// Does nothing when the mercenary has no view yet, so it is safe to call before the view
    /// exists.
    /// </summary>
    public void ShowUserMercenaryFireHelper(Senso.Model.Mercenary mercenary, Vector3 firePosition, FireHelperType fireHelperType)
    {
      MercenaryView mercenaryView = GetEntityView(mercenary) as MercenaryView;
      if (mercenaryView == null)
      {
        return;
      }

      mercenaryView.ShowFireHelper(firePosition, fireHelperType);
    }

    public void HideUserMercenaryFireHelper(Senso.Model.Mercenary mercenary)
    {
      MercenaryView mercenaryView = GetEntityView(mercenary) as MercenaryView;
      if (mercenaryView == null)
      {
        return;
      }

      mercenaryView.HideFireHelper();
    }

    #endregion

    #region Game events

    /// <summary>
    /// Item kinds not listed in the inner switch get no view, but every item is still registered
    /// with the tutorial popup manager. Entity types not listed get no view at all.
    /// </summary>
    private void GameOnEntityAdded(Senso.Model.Game game, Entity entity)
    {
      switch (entity.Type)
      {
        case EntityType.Mercenary:
          AddMercenaryView(entity as Senso.Model.Mercenary);
          break;
        case EntityType.Projectile:
          AddProjectileView(entity as Senso.Model.Projectile);
          break;
        case EntityType.Item:
          Senso.Model.Item item = entity as Senso.Model.Item;

          switch (item.ItemType)
          {
            case ItemType.Supply:
              // Supply items come from the typed pool rather than a prefab-id pool, so their view
              // is initialised without a pool manager.
              AddEntityView<SupplyItemView>(item);
              break;

            case ItemType.Battery:
              AddBatteryView(item);
              break;

            case ItemType.Flare:
              AddFlareView(item);
              break;

            case ItemType.Weapon:
              AddWeaponItemView(item);
              break;

            case ItemType.Ammo:
              AddAmmoView(item);
              break;

            case ItemType.Health:
              AddHealthView(item);
              break;

            case ItemType.Armor:
              AddArmorView(item);
              break;

            case ItemType.SpecialAmmo:
              AddSpecialChargeView(item);
              break;
          }

          GameTutorialPopupManager.AddItem(item);
          break;

        case EntityType.Weapon:
          // A weapon whose config has an empty PrefabId gets no view; see AddWeaponView.
          AddWeaponView(entity as Senso.Model.Weapon);
          break;

        case EntityType.Crate:
          AddCrateView(entity as Senso.Model.Crate);
          break;

        case EntityType.Vehicle:
          AddVehicleView(entity as Senso.Model.Vehicle);
          break;
      }
    }

    private void AddCrateView(Senso.Model.Crate crate)
    {
      // The view is looked up in a pool by the crate config's prefab id.
      AddEntityView(crate, crate.CmCrate.PrefabId);
    }

    private void AddVehicleView(Senso.Model.Vehicle vehicle)
    {
    }

    private void AddMercenaryView(Senso.Model.Mercenary mercenary)
    {
      if (entityViews.ContainsKey(mercenary))
      {
        Debug.LogWarning($"[GameView.AddMercenaryView] view was already added for mercenary {mercenary}");
        return;
      }

      // Mercenaries are not pooled: each one gets a new container instance. The counter suffix
      // keeps names unique when the same mercenary text repeats.
      GameObject mercenaryPrefab = UnityObjectExtensions.UnityObjectLoadPrefab<GameObject>("Prefabs/Battle/MercenaryContainer");
      MercenaryView mercenaryView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryView>(mercenaryPrefab, $"Mercenary_{mercenary}_{counter++}");
      mercenaryView.InitMercenary(mercenary, game);
      entityViews.Add(mercenary, mercenaryView);

      // For the user's own mercenary, the tutorial manager is told which mercenary to follow and
      // the controller starts observing it.
      if (GameController.Instance.IsUserMercenary(mercenary.Id))
      {
        GameTutorialPopupManager.UserMercenary = mercenary;
        GameController.Instance.StartObservingMercenary(mercenary.Id, true);
      }

      // Prepares effect pools for the class's special weapon when the mercenary appears.
      VfxPoolContainer.Instance.PoolVFXForWeapon(mercenary.CmClass.SpecialWeapon);
    }

    private void AddBatteryView(Senso.Model.Item battery)
    {
      AddEntityView(battery, battery.CmItem.PrefabId);
    }

    private void AddProjectileView(Senso.Model.Projectile projectile)
    {
      // Added to the list before the view, so the projectile is tracked even if the pool lookup
      // fails and no view is made.
      projectiles.Add(projectile);
      AddEntityView(projectile, projectile.CmProjectile.PrefabId);
    }

    private void AddWeaponView(Senso.Model.Weapon weapon)
    {
      if (!string.IsNullOrEmpty(weapon.CmWeapon.PrefabId))
      {
        AddEntityView(weapon, weapon.CmWeapon.PrefabId);
      }
    }

    private void AddWeaponItemView(Senso.Model.Item item)
    {
      // The weapon id is the first entry of the item config's Value. The weapon's rarity then
      // supplies the pickup asset id, so the pickup model depends on rarity, not on the weapon.
      CMWeapon cmWeapon = ConfigManager.ConfigModel.GetWeaponById(item.CmItem.Value[0]);
      string rarityId = cmWeapon.RarityId;
      CMWeaponRarity cmWeaponRarity = ConfigManager.ConfigModel.GetWeaponRarityById(rarityId);

      // Effect pools for the weapon are prepared only until InitialItemsDeployed sets the flag;
      // items spawned later reuse whatever pools exist.
      if (!initialItemsDeployed)
      {
        VfxPoolContainer.Instance.PoolVFXForWeapon(cmWeapon);
      }

      AddEntityView(item, cmWeaponRarity.PickupItemAssetId);
    }

    private void AddFlareView(Senso.Model.Item item)
    {
      // Flares always use the fixed "flare_gun" pool rather than a config prefab id.
      AddEntityView(item, "flare_gun");
    }

    private void AddAmmoView(Senso.Model.Item item)
    {
      AddEntityView(item, item.CmItem.PrefabId);
    }

    private void AddHealthView(Senso.Model.Item item)
    {
      AddEntityView(item, item.CmItem.PrefabId);
    }

    private void AddArmorView(Senso.Model.Item item)
    {
      AddEntityView(item, item.CmItem.PrefabId);
    }

    private void AddSpecialChargeView(Senso.Model.Item item)
    {
      AddEntityView(item, item.CmItem.PrefabId);
    }

    /// <summary>
    /// Shared path for pooled views. A duplicate entity only logs a warning, and an unknown pool id
    /// only logs an error, so in both cases nothing is added. The pool manager is handed to Init
    /// along with the entity.
    /// </summary>
    private void AddEntityView(Entity entity, string id)
    {
      if (entityViews.ContainsKey(entity))
      {
        Debug.LogWarning($"[GameView.AddEntityView] view was already added for entity {entity}");
        return;
      }

      Pellabex.Parzival.Pooling.PoolManager poolManager = Pellabex.Parzival.Pooling.PoolingManager.GetPoolManager(id);
      if (poolManager == null)
      {
        Debug.LogErrorFormat($"[GameView.AddEntityView] missing prefab {id}");
        return;
      }

      // The cast yields null if the pool does not hold EntityView components, and Init would then
      // throw.
      EntityView entityView = poolManager.Get() as EntityView;
      entityView.Init(entity, poolManager);
      entityView.Show();
      entityViews.Add(entity, entityView);
    }

    private void AddEntityView<T>(Entity entity) where T : EntityView
    {
      if (entityViews.ContainsKey(entity))
      {
        Debug.LogWarning($"[GameView.AddEntityView] view was already added for entity {entity}");
        return;
      }

      // Views from the typed pool get a null pool manager in Init, unlike the prefab-id path
      // above.
      T view = OutpostGameObjectPoolManager.Instance.Get<T>();

      view.Init(entity, null);
      view.Show();
      entityViews.Add(entity, view);
    }

    /// <summary>
    /// The y argument is not used; the explosion is placed at height 0 at (x, z). Camera shake is
    /// computed even when the explosion prefab is missing.
    /// </summary>
    public void AddExplosionView(float x, float y, float z, float radius, int duration, string explosionCmId)
    {
      CMExplosion cmExplosion = ConfigManager.ConfigModel.GetExplosionById(explosionCmId);

      Pellabex.Parzival.Pooling.PoolManager poolManager = Pellabex.Parzival.Pooling.PoolingManager.GetPoolManager(cmExplosion.PrefabId);
      if (poolManager == null)
      {
        Debug.LogErrorFormat($"[GameView.AddExplosionView] missing prefab {cmExplosion.PrefabId}");
      }
      else
      {
        ExplosionView explosionView = (ExplosionView) poolManager.Get();
        explosionView.Init(new Vector3(x, 0.0f, z), radius, duration, poolManager, cmExplosion);
      }

      // Shake strength is paired with the horizontal distance from the camera target. For example,
      // a target at (3, _, 4) and an explosion at (0, _, 0) give dx 3, dz 4 and distance 5.
      if (cmExplosion.ShakeAmount > 0.0f)
      {
        Vector3 cameraPosition = Pellabex.Outpost.Game.Camera.GameCamera.Instance.TargetPosition;
        float dx = cameraPosition.x - x;
        float dz = cameraPosition.z - z;
        float distance = Mathf.Sqrt(dx * dx + dz * dz);

        Pellabex.Outpost.Game.Camera.GameCamera.Instance.Shake(cmExplosion.ShakeAmount, distance, Pellabex.Outpost.Game.Camera.ShakeMode.Explosion);
      }
    }

    private void GameOnEntityRemoved(Senso.Model.Game game, Entity entity)
    {
      RemoveEntity(entity);
    }

    /// <summary>
    /// Pairs with AddMercenaryView: the instance is destroyed rather than returned to a pool.
    /// </summary>
    public void RemoveMercenaryView(Senso.Model.Mercenary mercenary)
    {
      if (!entityViews.ContainsKey(mercenary))
      {
        Debug.LogWarning($"[GameView.RemoveMercenaryView] missing view for mercenary {mercenary}");
        return;
      }

      EntityView mercenaryView = entityViews[mercenary];
      entityViews.Remove(mercenary);
      GameObject.Destroy(mercenaryView.gameObject);
    }

    /// <summary>
    /// The entry is removed before Return so the dictionary never points at a view already back in
    /// its pool.
    /// </summary>
    private void RemoveEntityView(Entity entity)
    {
      if (!entityViews.ContainsKey(entity))
      {
        Debug.LogWarning($"[GameView.RemoveEntityView] missing view for entity {entity}");
        return;
      }

      EntityView entityView = entityViews[entity];
      entityViews.Remove(entity);

      entityView.Return();


      // Every removed item plays the pickup sound at the view's last position, whatever the reason
      // for removal.
      if (entity is Senso.Model.Item)
      {
        OutpostAudioManager.PlayGameEffect("item_pickup_swipe_01", entityView.transform.position);
      }
    }

    /// <summary>
    /// Both tile calls pass straight to the world view, which owns tile state.
    /// </summary>
    public void DestroyTile(int count, int[] coords)
    {
      worldView.DestroyTiles(count, coords);
    }

    public void RegenerateTile(int x, int z)
    {
      worldView.RegenerateTile(x, z);
    }

    #endregion

    #region Shrink Area

    public void ShowShrinkWarningArea()
    {
      shrinkTargetAreaView.Show();
    }

    public void ShowShrinkArea()
    {
      gameStormView.gameObject.SetActive(true);
    }

    public void HideShrinkArea()
    {
      gameStormView.gameObject.SetActive(false);
      shrinkTargetAreaView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the storm area immediately, while UpdateShrinkArea below passes start and end values
    /// with a duration and warning time to the storm view.
    /// </summary>
    public void SetShrinkArea(Vector3 position, float radius)
    {
      gameStormView.SetArea(position, radius);
    }

    public void SetShrinkTargetArea(Vector3 position, float radius)
    {
      shrinkTargetAreaView.UpdateTargetArea(position, radius);
    }

    public void UpdateShrinkArea(Vector3 startPosition, float startRadius, Vector3 endPosition, float endRadius, float duration, float warningTime)
    {
      gameStormView.UpdateArea(startPosition, startRadius, endPosition, endRadius, duration, warningTime);
    }

    #endregion

    #region Tutorial

    public void ShowTutorialTargetArea(Vector3 position, float radius)
    {
      // The marker's x and z scale is half the radius, and its y scale is kept; a radius of 10
      // gives scale 5 on x and z.
      tutorialTargetAreaTransform.gameObject.SetActive(true);
      tutorialTargetAreaTransform.position = position;
      tutorialTargetAreaTransform.localScale = new Vector3(radius / 2.0f, tutorialTargetAreaTransform.localScale.y, radius / 2.0f);
    }

    public void HideTutorialTargetArea()
    {
      tutorialTargetAreaTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both entities must already have views, or the dictionary indexer throws
    /// KeyNotFoundException. The created line is kept in movementLineView so HideMovementLine can
    /// destroy it.
    /// </summary>
    public MovementLineView ShowMovementLine(Entity startEntity, Entity endEntity)
    {
      GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Battle/MovementLine");
      movementLineView = UnityObjectUtils.InstantiateGameObjectWithComponent<MovementLineView>(prefab, $"MovementLineView");

      EntityView startEntityView = entityViews[startEntity];
      EntityView endEntityView = entityViews[endEntity];
      movementLineView.Init(startEntityView, endEntityView);

      return movementLineView;
    }

    public void HideMovementLine()
    {
      if (movementLineView != null)
      {
        movementLineView.SafeDestroy();
        movementLineView = null;
      }
    }

    #endregion

    #region Helicopter

    /// <summary>
    /// The instance is stored in helicopterView; UpdateHelicopter and HideHelicopter do nothing
    /// once it is null.
    /// </summary>
    public HelicopterView ShowHelicopter(float angle, Point position, float duration)
    {
      GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Battle/Helicopter");
      helicopterView = UnityObjectUtils.InstantiateGameObjectWithComponent<HelicopterView>(prefab, $"HelicopterView");
      helicopterView.Init(angle, position, duration);

      return helicopterView;
    }

    public void HideHelicopter()
    {
      if (helicopterView != null)
      {
        helicopterView.SafeDestroy();
        helicopterView = null;
      }
    }

    public void UpdateHelicopter(float angle, Point position)
    {
      if (helicopterView != null)
      {
        helicopterView.ExternalUpdate(angle, position);
      }
    }

    #endregion

    #region Lighting

    /// <summary>
    /// The fade always starts from the scene defaults, not from the current lighting. An empty
    /// colour string or a negative intensity keeps the default for that value; for example,
    /// intensity -1 leaves the default intensity as the target.
    /// </summary>
    public void SetCustomLighting(string colorHex, float intensity, string ambientColorHex)
    {
      sourceLightColor = defaultLightColor;
      sourceLightIntensity = defaultLightIntensity;
      sourceAmbientLight = defaultAmbientLight;

      targetLightColor = defaultLightColor;
      targetLightIntensity = defaultLightIntensity;
      targetAmbientLight = defaultAmbientLight;

      if (!string.IsNullOrEmpty(colorHex))
      {
        targetLightColor = Pellabex.Utils.ColorUtils.HexToColor(colorHex);
      }

      if (!string.IsNullOrEmpty(ambientColorHex))
      {
        targetAmbientLight = Pellabex.Utils.ColorUtils.HexToColor(ambientColorHex);
      }

      if (intensity >= 0.0f)
      {
        targetLightIntensity = intensity;
      }

      Pellabex.Parzival.Coroutines.CoroutineManager.Instance.StartExternalCoroutine(CustomLightCoroutine());
    }

    /// <summary>
    /// The fade starts from the lighting shown now and returns to the defaults captured in
    /// ShowGameScene.
    /// </summary>
    public void ResetLighting()
    {
      sourceAmbientLight = RenderSettings.ambientLight;
      sourceLightColor = mainLight.color;
      sourceLightIntensity = mainLight.intensity;

      targetLightColor = defaultLightColor;
      targetLightIntensity = defaultLightIntensity;
      targetAmbientLight = defaultAmbientLight;

      Pellabex.Parzival.Coroutines.CoroutineManager.Instance.StartExternalCoroutine(CustomLightCoroutine());
    }

    /// <summary>
    /// The timer adds frame time each pass and the loop ends once it passes 1, so the blend runs
    /// for about one second. The first frame applies the source values exactly, since the timer
    /// starts at 0.
    /// </summary>
    private System.Collections.IEnumerator CustomLightCoroutine()
    {
      float timer = 0.0f;

      do
      {
        mainLight.color = Color.Lerp(sourceLightColor, targetLightColor, timer);
        mainLight.intensity = Mathf.Lerp(sourceLightIntensity, targetLightIntensity, timer);
        RenderSettings.ambientLight = Color.Lerp(sourceAmbientLight, targetAmbientLight, timer);
        timer += Time.deltaTime;

        yield return null;
      } while (timer <= 1.0f);
    }

    #endregion
  }
}
