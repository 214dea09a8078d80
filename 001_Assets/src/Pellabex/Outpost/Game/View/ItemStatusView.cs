/*
 * Shows a rarity icon that follows an item's on-screen position. Init picks a sprite from the
 * rarity rank and places the view. LateUpdate keeps it at the item's anchored position plus a
 * vertical offset, moving it only when that target differs from where it is. InitReset drops the
 * item link and restores the scale.
 */
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
  public class ItemStatusView : BaseUIView
  {
    private const float YOffset = 65f;

    [SerializeField]
    private Sprite common;
    [SerializeField]
    private Sprite rare;
    [SerializeField]
    private Sprite epic;
    [SerializeField]
    private Sprite legendary;
    [SerializeField]
    private Image iconImage;

    private Vector2 offsetVector;

    private ItemView itemView;

    protected override void Awake()
    {
      base.Awake();

      // The 65-unit offset is divided by UIManager.AspectRatioFactor, so a factor of 1.3 gives an
      // offset of 50 units.
      offsetVector = new Vector2(0, YOffset / UIManager.AspectRatioFactor);
      gameObject.SetActive(false);
    }

    public void Init(string id, BaseUIView parent, ItemView itemView, CMWeaponRarity weaponRarity)
    {
      base.Init(id, parent);

      this.itemView = itemView;

      // Ranks 1 to 3 map to rare, epic and legendary, and any other rank, including 0, uses the
      // common sprite.
      switch (weaponRarity.Rank)
      {
        case 1:
          iconImage.sprite = rare;
          break;
        case 2:
          iconImage.sprite = epic;
          break;
        case 3:
          iconImage.sprite = legendary;
          break;
        default:
          iconImage.sprite = common;
          break;
      }

      UpdatePosition();

      gameObject.SetActive(true);
    }

    protected override void InitReset()
    {
      base.InitReset();

      itemView = null;
      rectTransform.localScale = Vector3.one;
    }

    public override void Show(bool animated = false, bool recursively = true)
    {
      base.Show(animated, recursively);
      gameObject.SetActive(true);
    }

    public override void Hide(bool animated = false, bool recursively = true)
    {
      base.Hide(animated, recursively);
      gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
      UpdatePosition();
    }

    public void UpdatePosition()
    {
      // Equals(null) also catches a Unity object that was destroyed but is still referenced, in
      // which case the view stays where it was.
      if (itemView == null || itemView.gameObject.Equals(null)) return;

      Vector2 t = itemView.AnchoredPosition + offsetVector;
      if (Mathf.Approximately(t.x, rectTransform.anchoredPosition.x) &&
          Mathf.Approximately(t.y, rectTransform.anchoredPosition.y))
        return;

      rectTransform.anchoredPosition = t;
    }
  }
}
