/*
 * Loads the arena scene and wires the game view to it, and keeps per-frame upkeep for UI draw
 * order and projectile tiles. Awake publishes the static Instance, and Init subscribes to game and
 * controller events and builds the world view and damage-number pool. SetArena must come before
 * LoadScenes for non-tutorial modes, because the scene id is read from the arena config. The
 * additive load ends in ShowGameScene, which finds the tile manager, lightmap and main light and
 * captures the default lighting used by the lighting fades. OnDestroy removes the event handlers,
 * empties the shared sorted list and clears Instance.
 */
namespace Pellabex.Outpost.Game.View
{
  using System.Collections.Generic;
  using Senso.Model;
  using Parzival.Pooling;
  using Parzival.UI.View;
  using Parzival.Scenes;
  using Levels;
  using UnityEngine;

  using UnityEngine.SceneManagement;
  using SceneManager = Pellabex.Parzival.Scenes.SceneManager;

  public partial class GameView : MonoBehaviour
  {
    private string gameSceneId;

    /// <summary>
    /// Static and shared by all instances; Update sorts it in place and reorders the transforms'
    /// siblings to match.
    /// </summary>
    public static List<BaseUIView> SortedSet { get; } = new List<BaseUIView>();
    private static readonly GameUIViewComparer gameUiViewComparer = new GameUIViewComparer();

    public delegate void SceneLoadedEventHandler(GameView source);

    public event SceneLoadedEventHandler SceneLoaded;

    public static GameView Instance { get; private set; }

    public Senso.Model.Config.CMArena CMArena { get; private set; }

    [SerializeField]
    private GameStormView gameStormView;

    public GameStormView GameStormView => gameStormView;

    [SerializeField]
    private ShrinkTargetAreaView shrinkTargetAreaView;

    [SerializeField]
    private Transform tutorialTargetAreaTransform;

    public Texture2D HeightMapTexture => worldView == null ? null : worldView.HeightMapTexture;

    private Game game;
    private WorldView worldView;
    private HelicopterView helicopterView;
    private MovementLineView movementLineView;

    int mercenaryStatusViewOrderProcessingCounter = 0;

    private void Awake()
    {
      Instance = this;
    }

    /// <summary>
    /// The tutorial popups start disabled and are enabled only when the controller reports the
    /// Started state.
    /// </summary>
    public void Init(Game game)
    {
      this.game = game;

      GameTutorialPopupManager.Enabled = false;

      game.EntityAdded += GameOnEntityAdded;
      game.EntityRemoved += GameOnEntityRemoved;

      GameController.Instance.StateChanged += GameControllerOnStateChanged;

      worldView = new WorldView(game);
      worldView.SetTileManager(runtimeTileManager);

      SortedSet.Clear();

      // The storm and target views are shown with a placeholder area of radius 100 at the origin
      // for one frame, then hidden at end of frame by WaitForShrinkAreaStart.
      WarmUpShrinkAreas();

      initialItemsDeployed = false;

      energyUpdatePool = new EnergyUpdatePool();
      // Fills the damage-number pool with 50 views ahead of use.
      energyUpdatePool.FillPool(50);
    }

    private void GameControllerOnStateChanged(GameController gamecontroller, GameControllerState state)
    {
      switch (state)
      {
        case GameControllerState.Started:
          GameTutorialPopupManager.Enabled = true;
          break;
      }
    }

    private void WarmUpShrinkAreas()
    {
      gameStormView.gameObject.SetActive(true);
      gameStormView.SetArea(Vector3.zero, 100.0f);

      shrinkTargetAreaView.gameObject.SetActive(true);
      shrinkTargetAreaView.UpdateTargetArea(Vector3.zero, 100.0f);

      StartCoroutine(WaitForShrinkAreaStart());
    }

    private System.Collections.IEnumerator WaitForShrinkAreaStart()
    {
      yield return new WaitForEndOfFrame();

      gameStormView.gameObject.SetActive(false);
      shrinkTargetAreaView.gameObject.SetActive(false);
    }

    public void SetArena(Senso.Model.Config.CMArena cMArena)
    {
      CMArena = cMArena;
    }
    Pellabex.Outpost.Levels.RuntimeTileManager runtimeTileManager;

    /// <summary>
    /// Tutorial mode always loads the fixed training scene. A mode not listed leaves gameSceneId as
    /// it was, so the previous scene id is loaded again.
    /// </summary>
    public void LoadScenes(GameMode gameMode)
    {
      switch (gameMode)
      {
        case GameMode.Supply: gameSceneId = CMArena.SupplySceneId; break;
        case GameMode.Survival: gameSceneId = CMArena.SurvivalSceneId; break;
        case GameMode.Tutorial: gameSceneId = "training_map_sandy_beach"; break;
      }

      SceneManager.LoadSceneAsync(gameSceneId, LoadSceneMode.Additive, true, OnLoadGameScene);
    }

    private void OnLoadGameScene(Scene scene)
    {
      ShowGameScene();

      SceneLoaded?.Invoke(this);
    }

    /// <summary>
    /// Lighting methods depend on this running first, because it sets mainLight and the default
    /// colour, intensity and ambient values.
    /// </summary>
    public void ShowGameScene()
    {
      runtimeTileManager = SceneManager.GetComponentInScene<RuntimeTileManager>(gameSceneId);
      RuntimeLightmapManager runtimeLightmapManager = SceneManager.GetComponentInScene<RuntimeLightmapManager>(gameSceneId);
      runtimeLightmapManager.Apply();

      mainLight = SceneManager.GetComponentInScene<Light>(gameSceneId);

      defaultLightColor = mainLight.color;
      defaultLightIntensity = mainLight.intensity;
      defaultAmbientLight = RenderSettings.ambientLight;
    }

    Light mainLight;
    GoTween lightTween;

    private int counter = 0;

    #region Game events

    private void OnDestroy()
    {
      SortedSet.Clear();

      GameController.Instance.StateChanged -= GameControllerOnStateChanged;

      GameTutorialPopupManager.RemoveAll();

      if (game != null)
      {
        game.EntityAdded -= GameOnEntityAdded;
        game.EntityRemoved -= GameOnEntityRemoved;
      }

      if (lightTween != null)
      {
        lightTween.destroy();
        lightTween = null;
      }

      Instance = null;
    }
    bool initialItemsDeployed = false;

    /// <summary>
    /// Stops weapon effect pooling for later pickups and forces a garbage collection.
    /// </summary>
    public void InitialItemsDeployed()
    {
      initialItemsDeployed = true;
      System.GC.Collect();
    }

    #endregion

    Color defaultLightColor;
    float defaultLightIntensity;
    Color defaultAmbientLight;
    Color targetLightColor;
    float targetLightIntensity;
    Color targetAmbientLight;
    Color sourceLightColor;
    float sourceLightIntensity;
    Color sourceAmbientLight;

    EnergyUpdatePool energyUpdatePool;

    public void ShowEnergyUpdateView(EntityView entityView, int damage, bool nearDeath = false, bool critical = false, bool armor = false)
    {
      energyUpdatePool.ShowEnergyUpdateView(entityView, damage, nearDeath, critical, armor);
    }

    public bool GetTile(int mercenaryTileX, int mercenaryTileZ)
    {
      return worldView.InCover(mercenaryTileX, mercenaryTileZ);
    }

    /// <summary>
    /// Sibling order is rebuilt only every fifth frame. The checks skip entries that are null or
    /// whose GameObject compares equal to null, which covers destroyed Unity objects, and only
    /// transforms whose index differs are moved.
    /// </summary>
    private void Update()
    {
      mercenaryStatusViewOrderProcessingCounter++;
      if (mercenaryStatusViewOrderProcessingCounter >= 5)
      {
        mercenaryStatusViewOrderProcessingCounter = 0;

        List<BaseUIView> sortedList = SortedSet;
        sortedList.Sort(gameUiViewComparer);

        for (int i = 0; i < sortedList.Count; i++)
        {
          BaseUIView baseUIView = sortedList[i];
          if (baseUIView != null
            && baseUIView.transform != null
            && !baseUIView.gameObject.Equals(null)
            && (baseUIView.transform.GetSiblingIndex() != i))
          {
            baseUIView.transform.SetSiblingIndex(i);
          }
        }
      }

      for (int i = 0; i < projectiles.Count; i++)
      {
        Senso.Model.Projectile projectile = projectiles[i];
        // Projectiles with no vertical speed mark their current tile every frame through the world
        // view.
        if (System.Math.Abs(projectile.CmProjectile.SpeedY) < float.Epsilon)
        {
          worldView.ProjectileTile(projectile.TileX, projectile.TileZ);
        }
      }

      GameTutorialPopupManager.Update();
    }

    /// <summary>
    /// The steps must run in this order: tile manager initialisation, one end-of-frame wait, then
    /// the physical prefab lists, and only then the camera reads its settings from the tile
    /// manager.
    /// </summary>
    public System.Collections.IEnumerator GatherBits()
    {
      yield return runtimeTileManager.InitialisationLoop();

      yield return new WaitForEndOfFrame();

      yield return runtimeTileManager.BuildPhysicalObjectPrefabLists();

      Pellabex.Outpost.Game.Camera.GameCamera.Instance.UpdateSettings(runtimeTileManager);
    }

    /// <summary>
    /// Visibility is judged for the user's team index.
    /// </summary>
    public bool IsTileVisible(Entity entity)
    {
      return game.IsEntityVisible(entity, GameController.Instance.UserTeamIndex);
    }
  }
}
