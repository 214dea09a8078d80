/*
 * Sets the reticle's global shader colour by state and tests a ray against the level's blocking
 * tiles. Raycast works in the game's own coordinates: when the game is mirrored it flips the
 * direction and mirrors the origin. It then checks every tile in the rectangle the segment spans,
 * keeps the nearest hit, and converts that hit's tile back through the mirror.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Physics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public static class ReticleUtils
    {
        private static readonly Dictionary<ReticleState, Color> reticleColors = new Dictionary<ReticleState, Color>
        {
            {ReticleState.Disabled, new Color(1f, 0f, 0f, 0.45f)},
            {ReticleState.Aiming, new Color(0.8459f, 1f, 0.9725f, 0.50f)},
            {ReticleState.Firing, new Color(0.8459f, 1f, 0.9725f, 0.15f)},
        };

        private static World world;

        public static void SetFireState(ReticleState state)
        {
            // A state missing from the table makes the Dictionary indexer throw
            // KeyNotFoundException.
            Shader.SetGlobalColor(ShaderProperties.ReticleColor, reticleColors[state]);
        }

        public static bool Raycast(Ray ray, out CollisionPoint hit, float range)
        {
            // Fetched again on every call, so the static field holds the world of the latest
            // query.
            world = GameController.Instance.Game.World;

            var direction = ray.direction;
            if (GameController.Instance.IsMirrored)
            {
                direction *= -1;
            }

            var origin = GameController.Instance.ProcessMirrorCoordinates(ray.origin);

            var rangedDirection = direction * range;
            float minX;
            float maxX;

            if (rangedDirection.x > 0)
            {
                minX = origin.x;
                maxX = origin.x + rangedDirection.x;
            }
            else
            {
                minX = origin.x + rangedDirection.x;
                maxX = origin.x;
            }

            float minZ;
            float maxZ;

            if (rangedDirection.z > 0)
            {
                minZ = origin.z;
                maxZ = origin.z + rangedDirection.z;
            }
            else
            {
                minZ = origin.z + rangedDirection.z;
                maxZ = origin.z;
            }

            // Tiles are centred on whole coordinates, so adding 0.5 and flooring picks the nearest
            // tile: x = 2.4 maps to 2, and 2.6 maps to 3.
            int minTileX = (int)Math.Floor(minX + 0.5f);
            int maxTileX = (int)Math.Floor(maxX + 0.5f);
            int minTileZ = (int)Math.Floor(minZ + 0.5f);
            int maxTileZ = (int)Math.Floor(maxZ + 0.5f);

            // SegmentPosition starts at 2, so the first collision that reports a smaller position
            // replaces it.
            hit = new CollisionPoint { Side = CollisionSide.None, SegmentPosition = 2 };
            var collision = false;

            // The segment runs at height 0.5 from the origin to range units along the direction.
            var point1 = new Point(origin.x, 0.5f, origin.z);
            var endPosition = origin + direction * range;
            var point2 = new Point(endPosition.x, 0.5f, endPosition.z);

            for (int x = minTileX; x <= maxTileX; x++)
            {
                for (int z = minTileZ; z <= maxTileZ; z++)
                {
                    var tileX = x;
                    var tileZ = z;

                    var tile = world.GetTile(tileX, tileZ);

                    if (tile.Walkable == false)
                    {
                        // A one-unit square around the tile centre, reaching tile.Height / 16
                        // upward.
                        var box = new Box(tileX - 0.5f, tileZ + 0.5f, tileX + 0.5f, tileZ - 0.5f, tile.Height / 16f, 0f);
                        var line = Collisions.SegmentBoxCollision(point1, point2, box);

                        // Keeps the hit with the smallest SegmentPosition across all blocking
                        // tiles.
                        if (line.SegmentPosition < hit.SegmentPosition)
                        {
                            hit = line;

                            hit.TileX = GameController.Instance.ProcessMirrorCoordinateX(tileX);
                            hit.TileZ = GameController.Instance.ProcessMirrorCoordinateZ(tileZ);
                            collision = true;
                        }
                    }
                }
            }

            return collision;
        }
    }
}
