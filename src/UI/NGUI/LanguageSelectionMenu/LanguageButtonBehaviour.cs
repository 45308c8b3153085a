/*
 * Binds a language code and its owning menu to an instantiated button. Pressing the button only
 * marks that language as pending in the menu and does not apply it.
 */
using System;
using UnityEngine;

public class LanguageButtonBehaviour : MonoBehaviour
{
    private string language;
    private LanguageSelectionMenuBehaviour languageSelectionMenuBehaviour;

    public static GameObject NewInstance(LanguageSelectionMenuBehaviour languageSelectionMenuBehaviour, GameObject instance, string language)
    {
        // Returns null for null input. An object without this component is destroyed, and null is
        // returned for it as well.
        if (instance != null)
        {
            LanguageButtonBehaviour button = instance.GetComponent<LanguageButtonBehaviour>();
            if (button != null)
            {
                button.languageSelectionMenuBehaviour = languageSelectionMenuBehaviour;
                button.language = language;
            }
            else
            {
                UnityEngine.Object.Destroy(instance);
                instance = null;
            }
        }
        return instance;
    }

    public void SetLanguage()
    {
        languageSelectionMenuBehaviour.UpdateLanguage(language);
    }
}
