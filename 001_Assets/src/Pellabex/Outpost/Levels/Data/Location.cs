using System;
using UnityEngine;

namespace Pellabex.Outpost.Levels.Data
{
    /// <summary>
    /// A named place of a map (a MapLocationObject of the level): its locale id and its position on the map's XZ plane.
    /// </summary>
    [Serializable]
    public class Location
    {
        public string LocaleId;
        /// <summary>
        /// Position.y holds the map's Z coordinate, not a height.
        /// </summary>
        public Vector2 Position;

        public Location(string localeId, Vector2 position)
        {
            LocaleId = localeId;
            Position = position;
        }
    }
}
