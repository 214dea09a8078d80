/*
 * Extension methods that let TMP_Text labels and strings call into LocalisationManager directly.
 * Each text method either forwards its arguments unchanged or wraps them in a Locale first.
 */
using System;
using TMPro;

namespace Pellabex.Parzival.Localisation
{
    public static class LocalisationExtensions
    {
        public static void ApplyLocale(this TMP_Text text, Locale locale)
        {
            LocalisationManager.ApplyLocale(text, locale);
        }

        public static void ApplyLocale(this TMP_Text text, string localeId)
        {
            // An empty argument array makes LocalisationManager.ApplyLocale take the unformatted
            // path, so braces in the text are shown as written.
            LocalisationManager.ApplyLocale(text, new Locale(localeId, Array.Empty<object>()));     
        }

        public static void ApplyLocale(this TMP_Text text, string localeId, params object[] args)
        {
            // If the args array is empty, this takes the same unformatted path as the overload
            // above; otherwise the text goes through string.Format.
            LocalisationManager.ApplyLocale(text, new Locale(localeId, args));     
        }

        public static void ApplyLocaleId(this TMP_Text text, string localeId)
        {
            LocalisationManager.ApplyLocaleId(text, localeId);
        }

        public static void ApplyFormattedLocaleId(this TMP_Text text, string localeId, params object[] args)
        {
            LocalisationManager.ApplyFormattedLocaleId(text, localeId, args);
        }

        public static void ApplyLiteral(this TMP_Text text, string textBody)
        {
            LocalisationManager.ApplyLiteral(text, textBody);
        }

        /// <summary>
        /// Wraps a bare id with no arguments, so a string can be passed wherever a Locale is
        /// expected.
        /// </summary>
        public static Locale ToLocale(this string str)
        {
            return new Locale(str, Array.Empty<object>());
        }
    }
}
