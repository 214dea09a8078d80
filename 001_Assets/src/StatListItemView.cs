/*
 * A stat row showing an icon, a localised category name, the value and, when nonzero, an
 * increment; Init fills every field and then calls Reveal.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatListItemView : BaseUIView
{
    public static readonly string NameStatic = nameof(StatListItemView);

    #region Inspector

    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private TMP_Text categoryText;

    [SerializeField]
    private TMP_Text valueText;

    [SerializeField]
    private TMP_Text incrementText;

    #endregion

    #region Public members

    public void Init(
        string id,
        BaseUIView parent,
        Sprite sprite,
        string categoryLocaleId,
        float value,
        float increment)
    {
        base.Init(id, parent);

        iconImage.sprite = sprite;
        LocalisationManager.ApplyLocaleId(categoryText, categoryLocaleId);

        // Written as a literal using float's default ToString rather than looked up as a locale
        // id.
        LocalisationManager.ApplyLiteral(valueText, value.ToString());

        // Exact comparison: only an increment of exactly zero blanks the increment text.
        if (increment != 0)
        {
            ShowIncrement(increment);
        }
        else
        {
            incrementText.text = string.Empty;
        }

        Reveal();
    }

    #endregion

    private void Reveal()
    {
    }

    private void ShowIncrement(float increment)
    {
    }

    private void ShowWhitePulse()
    {
    }
}
