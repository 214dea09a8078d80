/*
 * Base view for quest displays; it holds a Quest and turns its required class or weapon ids into
 * localised names joined by " or ".
 */
using System.Linq;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.UI.View
{
    public class QuestView : BaseUIView
    {
        public Quest Quest;

        /// <summary>
        /// Localises each required class name in list order and adds " or " after every id except
        /// the last. For example, two classes give "&lt;first&gt; or &lt;second&gt;".
        /// RequiredClassIds must not be empty, because Last throws on an empty sequence.
        /// </summary>
        protected string ParseClassLocales()
        {
            var parsedText = string.Empty;
            
            var lastClass = Quest.RequiredClassIds.Last();
            foreach (var classId in Quest.RequiredClassIds)
            {
                parsedText += LocalisationManager.GetLocale(ConfigManager.ConfigModel.GetClassById(classId)?.NameLocaleId);

                if(classId != lastClass)
                    parsedText += " or ";
            }

            return parsedText;
        }

        /// <summary>
        /// Same pattern for weapon ids, looked up through GetWeaponById; RequiredWeaponIds must not
        /// be empty either.
        /// </summary>
        protected string ParseWeaponIds()
        {
            var parsedText = string.Empty;
            
            var lastWeapon = Quest.RequiredWeaponIds.Last();
            foreach (var weaponId in Quest.RequiredWeaponIds)
            {
                parsedText += LocalisationManager.GetLocale(ConfigManager.ConfigModel.GetWeaponById(weaponId)?.NameLocaleId);

                if(weaponId != lastWeapon)
                    parsedText += " or ";
            }

            return parsedText;
        }
    }
}
