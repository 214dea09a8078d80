/*
 * Shrink-type compass whose minimum distance tracks a radius; Init hands the rest to CompassView's
 * Init, and Change moves target and radius together.
 */
using UnityEngine;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.Game.View.UI {
    public class ShrinkCompassView : CompassView {
        public void Init(string gameObjectName, BaseUIView parent, int duration, Vector2 vector2, float radius) {
            Init(gameObjectName, parent, CompassType.Shrink, duration, vector2);

            minDistance = radius;
        }

        public void Change(Vector2 position, float radius) {
            targetPosition = position;

            minDistance = radius;
        }
    }
}
