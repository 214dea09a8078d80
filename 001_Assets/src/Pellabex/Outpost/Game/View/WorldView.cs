namespace Pellabex.Outpost.Game.View
{
  using System;
  using System.Collections.Generic;
  using Levels;
  using Senso.Model;
  using UnityEngine;

  /// <summary>
  /// The view of the map's tiles, owned by GameView: what the viewer (the user's mercenary, or the observed one in
  /// observer and ghost modes) sees around itself - the grass around it is highlighted and the roof of the building
  /// it stands in is opened - the grass that is destroyed, regenerated or shaken by projectiles, cover, and a
  /// height-map texture of the tiles (red: height, green: walkable, blue: cover).
  /// Tile coordinates given to DestroyTiles and RegenerateTile are view coordinates (already mirrored), the others are
  /// the game's.
  /// </summary>
  public class WorldView
  {
    private readonly Senso.Model.Game game;
    private readonly World world;

    private RuntimeTileManager runtimeTileManager;
    private GrassManager grassManager;
    private bool grassEnabled;

    private Texture2D heightMapTexture;
    private Color32[] heightMapPixels;

    /// <summary>
    /// 0 means no roof is open.
    /// </summary>
    private int openBuildingId;

    public WorldView(Senso.Model.Game game)
    {
      this.game = game;
      world = game.World;
    }

    #region Public properties

    public Texture2D HeightMapTexture => heightMapTexture;

    /// <summary>
    /// The building whose roof is open (0: none).
    /// </summary>
    public int OpenBuildingId => openBuildingId;

    #endregion

    #region Public methods

    public void SetTileManager(RuntimeTileManager tileManager)
    {
      runtimeTileManager = tileManager;
      // Grass effects come back on for every new tile manager, even after GrassCall turned them
      // off for the previous one.
      grassManager = tileManager != null ? tileManager.GrassManager : null;
      grassEnabled = grassManager != null;
      // Forgetting the open building makes the next visibility update open the roof of the
      // viewer's building in the new tiles.
      openBuildingId = 0;

      CreateHeightMap();
    }

    public void UpdatePlayerVisibility()
    {
      UpdateVisibility(GameController.Instance.UserMercenary);
    }

    public void UpdateObserverAndGhostVisibility()
    {
      // If GetMercenary gives null, there is no viewer: the highlight clears and any open roof
      // closes.
      UpdateVisibility(game.GetMercenary(GameController.Instance.ObservedMercenaryId));
    }

    public bool InCover(int x, int z)
    {
      return world.GetTile(x, z).Cover;
    }

    /// <summary>
    /// A projectile skims the tile: its grass shakes.
    /// </summary>
    public void ProjectileTile(int x, int z)
    {
      // Only cover tiles have grass. Coordinates here are the game's and are mirrored for the
      // grass.
      if (!grassEnabled || !world.IsLegalPosition(x, z) || !world.GetTile(x, z).Cover)
      {
        return;
      }

      GrassCall(() => grassManager.Shake(ToViewTileCoord(x, z)));
    }

    public void DestroyTiles(int count, int[] coords)
    {
      // coords holds count (x, z) pairs back to back. A count larger than the array allows stops
      // at its last full pair; for example, count 3 with 5 values gives 2 tiles.
      for (int i = 0; i < count && (i * 2 + 1) < coords.Length; i++)
      {
        int x = coords[i * 2];
        int z = coords[i * 2 + 1];

        if (grassEnabled && IsLegalViewTile(x, z))
        {
          GrassCall(() => grassManager.DestroyTile(new TileCoord(x, z)));
        }

        // Mirroring view coordinates again gives the game coordinates the height map is indexed
        // by.
        UpdateHeightMapPixel(GameController.Instance.ProcessMirrorCoordinateX(x), GameController.Instance.ProcessMirrorCoordinateZ(z));
      }

      // The texture is uploaded once for all the tiles.
      ApplyHeightMap();
    }

    public void RegenerateTile(int x, int z)
    {
      if (grassEnabled && IsLegalViewTile(x, z))
      {
        GrassCall(() => grassManager.RegenerateTile(new TileCoord(x, z)));
      }

      UpdateHeightMapPixel(GameController.Instance.ProcessMirrorCoordinateX(x), GameController.Instance.ProcessMirrorCoordinateZ(z));
      ApplyHeightMap();
    }

    #endregion

    #region Private methods

    private void UpdateVisibility(Mercenary viewer)
    {
      int buildingId = 0;

      // With a dead or airborne viewer, or none at all, buildingId stays 0, so the roof closes.
      if (viewer != null && viewer.Alive && viewer.Grounded)
      {
        int viewerX = viewer.TileX;
        int viewerZ = viewer.TileZ;

        if (grassEnabled)
        {
          int[][] tileArea = Senso.Model.Game.TileArea;
          // Out-of-range cover visibility is clamped; for example, 7 with three areas uses area 2.
          // A viewer without a class uses area 0.
          int visibilityIndex = viewer.CmClass == null ? 0 : Mathf.Clamp(viewer.CmClass.CoverVisibility, 0, tileArea.Length - 1);
          int[] area = tileArea[visibilityIndex];

          // The area is a flat list of (dx, dz) offsets, and an odd last value is ignored.
          for (int i = 0; i + 1 < area.Length; i += 2)
          {
            int x = viewerX + area[i];
            int z = viewerZ + area[i + 1];
            if (!world.IsLegalPosition(x, z) || !world.GetTile(x, z).Cover)
            {
              continue;
            }

            TileCoord tileCoord = ToViewTileCoord(x, z);
            // tileCoord is a fresh local on each iteration, so each lambda keeps its own tile.
            GrassCall(() => grassManager.AddVisibilityTile(tileCoord));
          }
        }

        buildingId = world.GetTile(viewerX, viewerZ).BuildingId;
      }

      // With no tile added, the grass drops its old highlight
      if (grassEnabled)
      {
        GrassCall(() => grassManager.UpdateVisibility());
      }

      SetOpenBuilding(buildingId);
    }

    private void SetOpenBuilding(int buildingId)
    {
      // For the same building, or with no tile manager, nothing changes. With no manager, the old
      // id also stays recorded.
      if (buildingId == openBuildingId || runtimeTileManager == null)
      {
        return;
      }

      // The old roof closes before the new one opens, so only one building is ever shown open.
      if (openBuildingId != 0)
      {
        foreach (BuildingTileObject buildingTileObject in runtimeTileManager.GetBuildingObjects(openBuildingId))
        {
          buildingTileObject.SetOpaque();
        }
      }

      openBuildingId = buildingId;

      if (openBuildingId != 0)
      {
        foreach (BuildingTileObject buildingTileObject in runtimeTileManager.GetBuildingObjects(openBuildingId))
        {
          buildingTileObject.SetTransparent(false);
        }
      }
    }

    private bool IsLegalViewTile(int viewX, int viewZ)
    {
      int x = GameController.Instance.ProcessMirrorCoordinateX(viewX);
      int z = GameController.Instance.ProcessMirrorCoordinateZ(viewZ);
      return world.IsLegalPosition(x, z);
    }

    private static TileCoord ToViewTileCoord(int x, int z)
    {
      return new TileCoord(GameController.Instance.ProcessMirrorCoordinateX(x), GameController.Instance.ProcessMirrorCoordinateZ(z));
    }

    /// <summary>
    /// The grass of a level comes with its vertex ranges baked into the scene; a level without them has no grass to
    /// drive, and the grass is left alone from then on.
    /// </summary>
    private void GrassCall(Action call)
    {
      try
      {
        call();
      }
      catch (Exception exception) when (exception is IndexOutOfRangeException || exception is NullReferenceException)
      {
        grassEnabled = false;
        Debug.LogWarning($"[WorldView.GrassCall] the level's grass has no tile data, grass effects are off ({exception.Message})");
      }
    }

    private void CreateHeightMap()
    {
      int width = world.Width;
      int height = world.Height;
      // A world with no size gets no texture, and every later height-map update and apply does
      // nothing.
      if (width <= 0 || height <= 0)
      {
        heightMapTexture = null;
        heightMapPixels = null;
        return;
      }

      heightMapTexture = new Texture2D(width, height);
      heightMapPixels = new Color32[width * height];

      for (int x = 0; x < width; x++)
      {
        for (int z = 0; z < height; z++)
        {
          UpdateHeightMapPixel(x, z);
        }
      }

      ApplyHeightMap();
    }

    private void UpdateHeightMapPixel(int x, int z)
    {
      if (heightMapPixels == null || !world.IsLegalPosition(x, z))
      {
        return;
      }

      Tile tile = world.GetTile(x, z);
      // Pixels are row-major with rows of width tiles: with width 64, tile (3, 2) is pixel 131.
      // Alpha is always 255.
      heightMapPixels[z * world.Width + x] = new Color32(tile.Height, (byte)(tile.Walkable ? 255 : 0), (byte)(tile.Cover ? 255 : 0), 255);
    }

    private void ApplyHeightMap()
    {
      if (heightMapTexture == null)
      {
        return;
      }

      heightMapTexture.SetPixels32(heightMapPixels);
      // Apply uploads the whole texture to the GPU.
      heightMapTexture.Apply();
    }

    #endregion
  }
}
