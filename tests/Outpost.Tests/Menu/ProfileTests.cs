/*
 * Starts a user with set medals and currencies and checks that the info, currency, arena and
 * mercenary widgets show them. It then feeds AppUser one user update and checks that each widget
 * follows. Selecting another mercenary swaps the render's texture, and a short run leaves one
 * RenderTextureRenderer. Last, a tap on the soft currency button hides it at once and pages to the
 * shop.
 */
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Graphics;
using Pellabex.Senso.Model.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The profile widgets show what AppUser holds and follow its changes; the currency buttons head to the shop.
    public class ProfileTests
    {
        [Fact]
        public void ProfileWidgetsShowTheUserAndFollowItsChanges()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user =>
            {
                user.Medals = 42;
                user.SoftCurrency = 321;
                user.HardCurrency = 7;
            });
            UserInfoPanelView info = OutpostRun.Find<UserInfoPanelView>();
            UserCurrencyPanelView currency = OutpostRun.Find<UserCurrencyPanelView>();
            ArenaView arena = OutpostRun.Find<ArenaView>();
            MainMenuMercenaryView mercenary = OutpostRun.Find<MainMenuMercenaryView>();
            Assert.Equal(new[] { "Kestrel", "42" }, new[] { Text(info, "userNameText"), Text(info, "medalText") });
            // Level 1 and 0/100 xp are not set in this callback; they come from the new-user
            // set-up that MetaMenu.Start runs.
            Assert.Equal(new[] { "321", "7", "1", "0/100" }, new[] { Text(currency, "softCurrencyText"), Text(currency, "hardCurrencyText"), Text(currency, "levelText"), Text(currency, "xPText") });
            Assert.Equal(new[] { "Arena 1", "Sandy Beach" }, new[] { Text(arena, "arenaText"), Text(arena, "nameText") });
            RawImage render = MetaMenu.Part<RawImage>(mercenary, "mercenaryImage");
            // The mercenary image shows a RenderTexture.
            Assert.True(render.enabled && render.texture is RenderTexture);
            MetaMenu.Tap(mercenary, "mercenaryImage");   // the render's tap animation

            // What a match's result or a purchase changes: each widget follows
            AppUser.Instance.ProcessUserUpdateData(new UserUpdateData
            {
                UpdateMedals = true, Medals = 130, UpdateArenaIndex = true, ArenaIndex = 1, UpdateSoftCurrency = true, SoftCurrency = 400,
                UpdateHardCurrency = true, HardCurrency = 9, UpdateXp = true, Xp = 30
            }, true);
            Assert.Equal("130", Text(info, "medalText"));
            Assert.Equal(new[] { "400", "9", "30/100" }, new[] { Text(currency, "softCurrencyText"), Text(currency, "hardCurrencyText"), Text(currency, "xPText") });
            // ArenaIndex 1 shows as "Arena 2", so arena index 0 showed as "Arena 1".
            Assert.Equal(new[] { "Arena 2", "Jungle Ruins" }, new[] { Text(arena, "arenaText"), Text(arena, "nameText") });
            // The old texture is kept so that the new selection can be seen to replace it at once,
            // without running any frames.
            Texture before = render.texture;
            AppUser.Instance.SelectMercenary(AppUser.Instance.MercenaryClassMap["class_1"]);
            Assert.NotSame(before, render.texture);
            run.RunFor(0.1f);
            // After the switch, exactly one RenderTextureRenderer exists.
            Assert.Single(OutpostRun.FindAll<RenderTextureRenderer>());

            // A currency button pages to the shop, and the currency buttons hide while the shop is shown
            MetaMenu.Tap(currency, "softCurrencButton");
            // The button's object is inactive straight after the tap, before the page change is
            // waited for.
            Assert.False(MetaMenu.Part<Transform>(currency, "softCurrencButton").gameObject.activeSelf);
            run.RunUntil(() => OutpostView.Instance.CurrentRootPanel == RootPanel.Shop, "the shop page");
            MetaMenu.NoException(run);
        }

        private static string Text(Component view, string field) => MetaMenu.Part<TMP_Text>(view, field).text;
    }
}
