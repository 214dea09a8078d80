/*
 * Read-only pairing of a locale id with its format arguments, which
 * LocalisationManager.ApplyLocale turns into label text.
 */
namespace Pellabex.Parzival.Localisation
{
    public readonly struct Locale
    {
        public string LocaleId { get; }
        public object[] Arguments { get; }

        public Locale(string localeId, params object[] args)
        {
            LocaleId = localeId;
            Arguments = args;
        }
    }
}
