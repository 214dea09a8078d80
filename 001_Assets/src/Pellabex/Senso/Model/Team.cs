/*
 * Keeps a team's alive count and its fog-of-war state. ResetVisibility clears a tile grid and two
 * 256-entry flag tables for canopy and building ids. ApplyMercenaryVisibility then marks the tiles
 * around each member and the canopy and building it stands in, and IsTileVisible and
 * IsBuildingVisible answer queries from that state. Small holders for destroying or regenerating
 * tiles and for a grid point with a distance sit alongside.
 */
using System;

using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
  public class Team
  {
    private Game game;
    private bool[,] VisibilityMatrix;
    private bool[] CanopyVisibility;
    private bool[] BuildingVisibility;

    public int AliveMembers;
    public int GameRank;

    public Team(Game game, CMWeapon cmWeapon, int aliveMembers)
    {
      this.game = game;

      this.AliveMembers = aliveMembers;
      this.GameRank = 0;
      // Starts empty so the first ResetVisibility allocates a grid of map size.
      this.VisibilityMatrix = new bool[0, 0];
      this.CanopyVisibility = new bool[256];
      this.BuildingVisibility = new bool[256];
    }

    public bool IsTileVisible(int x, int z)
    {
      // Tiles without cover are always visible, and so is any position outside the grid, including
      // before the first reset.
      if (!game.World.GetTile(x, z).Cover)
      {
        return true;
      }
      if (VisibilityMatrix == null)
      {
        return true;
      }
      if (x < 0 || x > VisibilityMatrix.GetUpperBound(0))
      {
        return true;
      }
      if (z < 0 || z > VisibilityMatrix.GetUpperBound(1))
      {
        return true;
      }
      return VisibilityMatrix[x, z];
    }

    public bool IsBuildingVisible(int x, int z)
    {
      Tile tile = this.game.World.GetTile(x, z);
      // An id of 0 means no canopy or building; otherwise the id must have been marked this tick,
      // and ids must stay below 256.
      if (tile.CanopyId != 0 && !CanopyVisibility[tile.CanopyId])
      {
        return false;
      }
      if (tile.BuildingId != 0 && !BuildingVisibility[tile.BuildingId])
      {
        return false;
      }
      return true;
    }

    public void ResetVisibility()
    {
      // A new grid is allocated only when the map size changes; otherwise the existing one is
      // cleared in place.
      if (VisibilityMatrix.Length != (game.World.Height * game.World.Width))
      {
        VisibilityMatrix = new bool[game.World.Width, game.World.Height];
      }
      else
      {
        Array.Clear(VisibilityMatrix, 0, VisibilityMatrix.Length);
      }
      Array.Clear(CanopyVisibility, 0, CanopyVisibility.Length);
      Array.Clear(BuildingVisibility, 0, BuildingVisibility.Length);
    }

    public void ApplyMercenaryVisibility(Mercenary mercenary)
    {
      if (mercenary == null)
      {
        return;
      }
      // CoverVisibility is clamped into the TileArea range. Each area holds x,z offset pairs, and
      // offsets past the map edge are clamped onto the edge tile instead of being skipped.
      int maxVisibilityIndex = Game.TileArea.Length - 1;
      int visibilityIndex = mercenary.CmClass.CoverVisibility;
      if (visibilityIndex < 0)
      {
        visibilityIndex = 0;
      }
      if (visibilityIndex > maxVisibilityIndex)
      {
        visibilityIndex = maxVisibilityIndex;
      }
      int[] area = Game.TileArea[visibilityIndex];
      int mercX = mercenary.TileX;
      int mercZ = mercenary.TileZ;
      for (int i = 0; i < area.Length; i += 2)
      {
        int j = mercX + area[i];
        int k = mercZ + area[i + 1];
        if (j < 0)
        {
          j = 0;
        }
        if (j > (game.World.Width - 1))
        {
          j = game.World.Width - 1;
        }
        if (k < 0)
        {
          k = 0;
        }
        if (k > (game.World.Height - 1))
        {
          k = game.World.Height - 1;
        }
        VisibilityMatrix[j, k] = true;
      }
      int mercTileCanopyId = game.World.GetTile(mercX, mercZ).CanopyId;
      if (mercTileCanopyId != 0)
      {
        CanopyVisibility[mercTileCanopyId] = true;
      }
      int mercTileBuildingId = game.World.GetTile(mercX, mercZ).BuildingId;
      if (mercTileBuildingId != 0)
      {
        BuildingVisibility[mercTileBuildingId] = true;
      }
    }
  }

  public class DestroyingTile
  {
    public Tile Tile;
    public int X;
    public int Z;
    public DestroyingTile(Tile tile, int x, int z)
    {
      Tile = tile;
      X = x;
      Z = z;
    }
  }

  public class RegeneratingTile
  {
    public Tile Tile;
    public int X;
    public int Z;
    public int Counter;
    public RegeneratingTile(Tile tile, int x, int z, int counter)
    {
      Tile = tile;
      X = x;
      Z = z;
      Counter = counter;
    }
  }

  public class DistancePoint
  {
    public float distance;
    public int x;
    public int z;
    public DistancePoint(int x, int z, float distance)
    {
      this.x = x;
      this.z = z;
      this.distance = distance;
    }
  }
}
