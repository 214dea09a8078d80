/*
 * Item view that shows and hides a shadow object along with the base item view.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class FlareItemView : ItemView
    {
        [SerializeField]
        private GameObject shadow;

        public override void Show()
        {
            base.Show();

            shadow.SetActive(true);
        }

        public override void Hide()
        {
            base.Hide();

            shadow.SetActive(false);
        }
    }
}
