namespace Pellabex.Parzival.Localisation
{
    /// <summary>
    /// Raised by LocalisationManager.OnSetLanguage with the id of the language that has just become current.
    /// </summary>
    public delegate void SetLanguageEventHandler(string languageId);
}
