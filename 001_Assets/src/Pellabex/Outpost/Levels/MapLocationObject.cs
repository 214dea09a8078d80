/*
 * Stores a locale id and turns the object's ground position into a Location by mapping world X and
 * Z to the vector's x and y.
 */
using Pellabex.Outpost.Levels.Data;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    public class MapLocationObject : MonoBehaviour
    {
        [SerializeField] private string LocaleId;

        public Location GetLocation()
        {
            return new Location(LocaleId, new Vector2(transform.position.x, transform.position.z));
        }

        public void SetLocale(string localeId)
        {
            LocaleId = localeId;
        }

        public void SetPosition(Vector2 position)
        {
            // Reverses GetLocation's mapping: vector y becomes world Z, and the height is reset to
            // 0.
            transform.position = new Vector3(position.x, 0, position.y);
        }
    }
}
