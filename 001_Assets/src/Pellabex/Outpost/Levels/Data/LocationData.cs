using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Outpost.Levels.Data
{
    /// <summary>
    /// The named places of one map, kept as an asset beside the map's template (locationData.asset) and read by the
    /// deploy map and the minimap.
    /// </summary>
    public class LocationData : ScriptableObject
    {
        /// <summary>
        /// Starts as an empty list, not null, so a new asset can be read before any location is
        /// added.
        /// </summary>
        public List<Location> Locations = new List<Location>();
    }
}
