/*
 * Static registry that maps language ids to Unity SystemLanguage values, stores translated strings
 * per language, and resolves locale ids into text for TextMeshPro labels. A language must be added
 * with AddLanguage before SetLanguage or AddLocale accepts it. SetLanguage saves the id to
 * PlayerPrefs, points currentLocales at that language's table, and notifies listeners through both
 * EventManager and OnSetLanguage. GetLocale tries the current table first, then the built-in
 * strings, then the default language's table, and finally returns the id itself. The logging
 * methods have empty bodies, so their warnings produce no output.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Parzival.Event;
using TMPro;
using UnityEngine;

namespace Pellabex.Parzival.Localisation
{
    public static class LocalisationManager
    {
        /// <summary>
        /// Built-in strings used before any language is set. They are also checked when the current
        /// table lacks an id, ahead of the default language's table.
        /// </summary>
        private static readonly Dictionary<string, string> hardcodedLocales = new Dictionary<string, string>
        {
            { "loading", "Loading" },
            { "general_error_title", "Oops!" },
            { "general_error_body", "Your server connection was interrupted... Give it another go?" },
            { "option_accept", "OK" },
            { "option_cancel", "Cancel" },

            { "maintenance_title", "Maintenance" },
            { "maintenance_locale", "Sorry for the inconvenience but we are\nperforming some maintenance at the moment." },

            { "unsupported_version_title", "Oops!" },
            { "unsupported_version_body", "Your game is out-of-date. Please update the game." },
            
            { "ban_title", "Oops!" },
            { "ban_locale", "Your server connection was interrupted..." },
        };

        /// <summary>
        /// These ids match keys in hardcodedLocales. SoftCurrencyPriceLocaleId and the ids after it
        /// have no built-in entry and resolve only from a loaded table.
        /// </summary>
        public const string LoadingLocaleId = "loading";
        public const string GeneralErrorTitleLocaleId = "general_error_title";
        public const string GeneralErrorBodyLocaleId = "general_error_body";
        public const string OptionAcceptLocaleId = "option_accept";
        public const string OptionCancelLocaleId = "option_cancel";
        public const string UnsupportedVersionTitleLocaleId = "unsupported_version_title";
        public const string UnsupportedVersionBodyLocaleId = "unsupported_version_body";
        public const string MaintenanceTitleLocaleId = "maintenance_title";
        public const string MaintenanceBodyLocaleId = "maintenance_locale";
        public const string BanTitleLocaleId = "ban_title";
        public const string BanBodyLocaleId = "ban_locale";
        public const string SoftCurrencyPriceLocaleId = "soft_currency_price";
        public const string HardCurrencyPriceLocaleId = "hard_currency_price";
        public const string DayShortLocaleId = "day_short";
        public const string HourShortLocaleId = "hour_short";
        public const string MinuteShortLocaleId = "minute_short";
        public const string SecondShortLocaleId = "second_short";

        /// <summary>
        /// Event name passed to EventManager.Dispatch, with the new language id as its payload.
        /// </summary>
        public const string EventSetLanguage = "LocalisationManager.SetLanguage";
        public const string Placeholder = "Placeholder";

        public const string DefaultLanguage = "En";

        /// <summary>
        /// Language id to SystemLanguage. Several ids may map to the same SystemLanguage, and
        /// lookups by SystemLanguage take the first matching key.
        /// </summary>
        private static readonly Dictionary<string, SystemLanguage> languages = new Dictionary<string, SystemLanguage>();
        /// <summary>
        /// One table of locale id to text per language id. Each table is created on first use by
        /// AddLocale or SetLanguage.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> locales = new Dictionary<string, Dictionary<string, string>>();
        
        /// <summary>
        /// Stays null until SetLanguage succeeds. GetLocale reads it only after checking
        /// CurrentLanguageId, which is assigned together with it.
        /// </summary>
        private static Dictionary<string, string> currentLocales;

        private static Dictionary<string, int> afu;
        public static string CurrentLanguageId { get; private set; }

        public static event SetLanguageEventHandler OnSetLanguage;

        public static int AddLanguage(string languageId)
        {
            // Returns the number of registered languages. For example, adding "En" then "Fr"
            // returns 2, and a later "Xx" logs a warning and still returns 2.
            var language = languageId switch
            {
                "ZhSi" => SystemLanguage.ChineseSimplified,
                "ZhTr" => SystemLanguage.ChineseTraditional,
                "Es" => SystemLanguage.Spanish,
                DefaultLanguage => SystemLanguage.English,
                "Ar" => SystemLanguage.Arabic,
                "Pt" => SystemLanguage.Portuguese,
                "Ru" => SystemLanguage.Russian,
                "Ja" => SystemLanguage.Japanese,
                "De" => SystemLanguage.German,
                "Ko" => SystemLanguage.Korean,
                "Fr" => SystemLanguage.French,
                "Tr" => SystemLanguage.Turkish,
                "It" => SystemLanguage.Italian,
                _ => SystemLanguage.Unknown
            };

            if (language == SystemLanguage.Unknown)
            {
                LogWarning($"[LocalisationManager.AddLanguage] missing language id {languageId} mapping");
                return languages.Count;
            }

            return AddLanguage(languageId, language);
        }

        public static int AddLanguage(string languageId, SystemLanguage language)
        {
            // Re-adding an id replaces its mapping and leaves the count unchanged.
            if (languages.ContainsKey(languageId))
            {
                LogWarning($"[LocalisationManager.AddLanguage] overriding language id {languageId} with language {language}");
            }

            languages[languageId] = language;

            return languages.Count;
        }

        public static bool HasLanguage(SystemLanguage language)
        {
            // Linear scan over all mapped values.
            return languages.Values.Contains(language);
        }

        public static bool HasLanguage(string languageId)
        {
            return languages.ContainsKey(languageId);
        }

        public static bool SetLanguage(SystemLanguage language)
        {
            foreach (var languageId in languages.Keys)
            {
                if (languages[languageId] == language)
                {
                    return SetLanguage(languageId);
                }
            }

            LogWarning($"[LocalisationManager.AddLocale] missing language {language}");
            return false;
        }

        public static bool SetLanguage(string languageId)
        {
            // The id is stored before any check runs, so an id that is then rejected is still
            // saved as the selection.
            PlayerPrefs.SetString("selected_language_id", languageId);
            PlayerPrefs.Save();

            // Selecting the current language again returns false without notifying anyone, so
            // listeners fire only on a real change.
            if (languageId == CurrentLanguageId)
            {
                LogWarning($"[LocalisationManager.SetLanguage] language {languageId} is current language already");
                return false;
            }

            if (!languages.ContainsKey(languageId))
            {
                LogWarning($"[LocalisationManager.SetLanguage] missing language with id {languageId}");
                return false;
            }
            
            // A language with no locales yet gets an empty table, so currentLocales is never null
            // past this point and every lookup falls through to the fallbacks.
            if (!locales.ContainsKey(languageId))
            {
                locales.Add(languageId, new Dictionary<string, string>());
            }

            CurrentLanguageId = languageId;
            currentLocales = locales[CurrentLanguageId];

            // State is updated before notifying, so handlers that call GetLocale already see the
            // new language.
            EventManager.Dispatch(null, EventSetLanguage, languageId);
            OnSetLanguage?.Invoke(languageId);

            return true;
        }

        public static bool AddLocale(string languageId, string localeId, string locale)
        {
            // Locales can only be added for registered languages. Adding the same id again
            // overwrites the earlier text.
            if (!languages.ContainsKey(languageId))
            {
                LogWarning($"[LocalisationManager.AddLocale] missing language {languageId} adding locale {localeId}");
                return false;
            }

            if (!locales.ContainsKey(languageId))
            {
                locales.Add(languageId, new Dictionary<string, string>());
            }

            var dictionary = locales[languageId];
            if (dictionary.ContainsKey(localeId))
            {
                LogWarning($"[LocalisationManager.AddLocale] overriding locale {localeId} with language id {languageId}");
            }

            // Turns the two-character sequence backslash-n into a real newline. For example,
            // "Line1\nLine2" as typed in data becomes two lines.
            dictionary[localeId] = locale.Replace(@"\n", "\n");
            return true;
        }

        public static string GetLocale(string localeId)
        {
            // With no language set, only the built-in strings are available; any other id comes
            // back unchanged.
            if (string.IsNullOrWhiteSpace(CurrentLanguageId))
            {
                LogWarning("[LocalisationManager.GetLocale] no language was set");
                return hardcodedLocales.ContainsKey(localeId) ? hardcodedLocales[localeId] : localeId;
            }

            // Example with "Fr" current: a "loading" entry missing from the French table gives
            // "Loading". A "day_short" missing from French but present in "En" gives the English
            // text. Anything else returns "day_short" as-is.
            if (currentLocales.ContainsKey(localeId))
            {
                return currentLocales[localeId];
            }

            if (hardcodedLocales.ContainsKey(localeId))
            {
                return hardcodedLocales[localeId];
            }

            if (locales.ContainsKey(DefaultLanguage) && locales[DefaultLanguage].ContainsKey(localeId))
            {
                return locales[DefaultLanguage][localeId];
            }

            LogWarning($"[LocalisationManager.GetLocale] missing locale with id {localeId}");
            return localeId;
        }

        public static string GetFormattedLocale(string localeId, params object[] args)
        {
            var localeBase = GetLocale(localeId);
            // A missing id returns the id itself, so it is still formatted. Only blank text, such
            // as an entry of "", falls back to the raw id. "{0} coins" with 5 gives "5 coins", but
            // a placeholder such as {1} with only one argument makes string.Format throw
            // FormatException.
            return !string.IsNullOrWhiteSpace(localeBase) ? string.Format(localeBase, args) : localeId;
        }

        public static void ApplyLocale(TMP_Text text, Locale locale)
        {
            // Null or empty arguments skip string.Format, so literal braces in the text are not
            // treated as placeholders.
            if (locale.Arguments == null || locale.Arguments.Length == 0)
            {
                ApplyLocaleId(text, locale.LocaleId);
                return;
            }

            ApplyFormattedLocaleId(text, locale.LocaleId, locale.Arguments);
        }

        public static void ApplyLocaleId(TMP_Text text, string localeId)
        {
            text.text = GetLocale(localeId);
        }

        public static void ApplyFormattedLocaleId(TMP_Text text, string localeId, params object[] args)
        {
            text.text = GetFormattedLocale(localeId, args);
        }

        public static void ApplyLiteral(TMP_Text text, string textBody)
        {
            // Writes the text as given, with no lookup.
            text.text = textBody;
        }

        public static string ToOrdinal(int number, bool superscript = false, int size = 0)
        {
            // Zero and negative numbers come back as plain digits with no suffix or tags.
            if (number <= 0)
            {
                return number.ToString();
            }

            var sizeString = string.Empty;
            var superscriptString = string.Empty;

            // Only opening tags are added. Because the suffix ends the string, they cover just the
            // suffix: ToOrdinal(1, true, 4) gives "1<size=+4><sup>st".
            if (size != 0)
            {
                sizeString = $"<size=+{size}>";
            }
            if (superscript)
            {
                superscriptString = "<sup>";
            }

            // 11, 12 and 13 are checked first on the last two digits, so 112 gives "112th", while
            // 21 gives "21st" and 102 gives "102nd".
            switch (number % 100)
            {
                case 11:
                case 12:
                case 13:
                    return $"{number}{sizeString}{superscriptString}th";
            }

            switch (number % 10)
            {
                case 1:
                    return $"{number}{sizeString}{superscriptString}st";
                case 2:
                    return $"{number}{sizeString}{superscriptString}nd";
                case 3:
                    return $"{number}{sizeString}{superscriptString}rd";
                default:
                    return $"{number}{sizeString}{superscriptString}th";
            }
        }

        public static void Log(object message)
        {
        }

        public static void LogWarning(object message)
        {
        }

        public static void LogError(object message)
        {
        }
    }
}
