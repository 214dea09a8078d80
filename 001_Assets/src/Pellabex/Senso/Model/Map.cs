/*
 * Serializable map data: a two-dimensional Tiles array with Width and Height stored beside it, a
 * BorderTile, and spawn areas and drop targets built on Shape.
 */
using System;
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
  [Serializable]
  public class Shape
  {
    public byte Type;
    public Point Position;
    public Point Size;
  }

  [Serializable]
  public class SpawnArea : Shape
  {
    public bool Initial;
    public byte TeamIndex;
  }

  [Serializable]
  public class Map
  {
    public int Width;
    public int Height;
    public Tile[,] Tiles;
    public SpawnArea[] SpawnAreas;
    public Shape[] DropTargets;
    public Tile BorderTile;
  }
}
