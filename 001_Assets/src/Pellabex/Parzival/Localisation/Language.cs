namespace Pellabex.Parzival.Localisation
{
    /// <summary>
    /// The languages the game ships, one per locale column of the config (CMLocale). BootstrapManager registers them
    /// with LocalisationManager by name (nameof), so the names are the language ids.
    /// </summary>
    public enum Language
    {
        En,
        Es,
        Fr,
        De,
        It,
        Tr,
        Ru,
        Pt,
        Ko,
        Ja,
        /// <summary>
        /// ZhSi and ZhTr must match the ids LocalisationManager.AddLanguage maps to Chinese.
        /// </summary>
        ZhSi,
        ZhTr
    }
}
