/*
 * Each time the menu is enabled, loads the terms text asset for the current language and shows it
 * in the legal label. Nothing is loaded when no Localization instance exists.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using CyteTec.Localization;

public class LegalMenuBehaviour : MonoBehaviour
{
    private string currentLanguage;
    
    void OnEnable()
    {
        Localization loc = Localization.instance;
        if (loc != null)
        {            
            StartCoroutine(LoadTerms(loc, string.Format("Terms{0}", LanguageManager.instance.CurrentLanguage)));
        }
    }
    
    private IEnumerator LoadTerms(Localization loc, string terms)
    {
        TextAsset termsTXT = null;
        StringBuilder termsPath = new StringBuilder();
        termsPath.Append("Terms/");
        termsPath.Append(terms);

        // Waits for the loader coroutine. Its callback sets termsTXT, so a language "English"
        // requests asset "TermsEnglish" at "Terms/TermsEnglish".
        yield return StartCoroutine(AssetBundleManager.Instance.GetAsset(termsPath.ToString(), terms, value =>
        {
            termsTXT = value as TextAsset;
        }));
        
        UILabel termsLabel = transform.FindChild("PanelLegal/ClippingLegal/Label").GetComponent<UILabel>();
        termsLabel.text = termsTXT.text;
        // Records which language the terms were loaded for.
        currentLanguage = loc.currentLanguage;
    }
}
