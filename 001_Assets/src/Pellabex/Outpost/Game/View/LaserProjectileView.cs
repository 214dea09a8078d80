/*
 * Colours a laser projectile's trail by setting its LUT texture, chosen either by weapon rarity or
 * by team. Both overrides end in trail.SetLut, so whichever one runs last decides the look.
 */
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
  public class LaserProjectileView : ProjectileView
  {
    [SerializeField]
    private Texture team0LutTexture;

    [SerializeField]
    private Texture team1LutTexture;

    [SerializeField]
    private Texture commonLutTexture;

    [SerializeField]
    private Texture rareLutTexture;

    [SerializeField]
    private Texture epicLutTexture;

    [SerializeField]
    private Texture legendaryLutTexture;

    [SerializeField]
    private VfxLaserTrail trail;

    protected override void SetUpRarities(CMWeaponRarity weaponRarity)
    {
      Texture lutTexture;

      // Ranks 1 to 3 pick the rare, epic and legendary textures, and any other rank uses the
      // common texture.
      switch (weaponRarity.Rank)
      {
        case 1:
          lutTexture = rareLutTexture;
          break;
        case 2:
          lutTexture = epicLutTexture;
          break;
        case 3:
          lutTexture = legendaryLutTexture;
          break;
        default:
          lutTexture = commonLutTexture;
          break;
      }

      trail.SetLut(lutTexture);
    }

    protected override void SetUpTeamColors(int teamIndex)
    {
      switch (GameController.Instance.GameUserMode)
      {
        case GameUserMode.Player:
        case GameUserMode.Ghost:
          // Players and ghosts see their own mercenary team with team0LutTexture and every other
          // team with team1LutTexture. Observers go by the raw index instead, 0 versus any other
          // value. Any other mode leaves the trail unchanged.
          trail.SetLut(GameController.Instance.IsUserMercenaryTeam(teamIndex) ? team0LutTexture : team1LutTexture);
          break;
        case GameUserMode.Observer:
          trail.SetLut(teamIndex == 0 ? team0LutTexture : team1LutTexture);
          break;
      }
    }
  }
}
