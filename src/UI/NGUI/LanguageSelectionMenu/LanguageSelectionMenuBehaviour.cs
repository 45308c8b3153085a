/*
 * Builds one button per language from the language manager and keeps a pending choice apart from
 * the active language. Awake caches the grid and sizes the button array. Start creates the
 * buttons, highlights the active one and sets their localized names. UpdateLanguage only moves the
 * highlight, while ChangeLanguage applies the choice, stores it on the account and sends it to the
 * backend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;

public class LanguageSelectionMenuBehaviour : MonoBehaviour
{
    private List<string> languages;
    private UIGrid languagesTable;
    private GameObject[] languageObjects;
    /// <summary>
    /// Pending selection. It equals the active language until a button is pressed, and
    /// ChangeLanguage compares it against the active one.
    /// </summary>
    private string currentLanguage;

    public string CurrentLanguage
    {
        get
        {
            return currentLanguage;
        }
    }

    void Awake()
    {
        languagesTable = transform.FindChild("FrontPanel/LanguagePanel/Grid").GetComponent<UIGrid>();
        languages = LanguageManager.instance.Languages;
        // Index i in languageObjects matches index i in languages, which UpdateLanguage relies on
        // to pair each button with its code.
        languageObjects = new GameObject[languages.Count];
    }

    void Start()
    {
        currentLanguage = LanguageManager.instance.CurrentLanguage;

        for (int i = 0; i < languages.Count; i++)
        {
            // The prefab is loaded and instantiated once per language. After parenting, the local
            // transform is reset so each button sits at the grid origin with unit scale.
            languageObjects[i] = Instantiate(Resources.Load("Language/LanguageButton")) as GameObject;

            languageObjects[i].transform.parent = languagesTable.transform;
            languageObjects[i].transform.localPosition = Vector3.zero;
            languageObjects[i].transform.localRotation = Quaternion.identity;
            languageObjects[i].transform.localScale = Vector3.one;

            // The matching language shows LabelCurrent and Icon and hides Label, and every other
            // language does the reverse. Matching uses exact string equality.
            if (currentLanguage.Equals(languages[i]))
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(true);
            }
            else
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(false);
            }

            LanguageButtonBehaviour.NewInstance(this, languageObjects[i], languages[i]);
        }

        for (int i = 0; i < languageObjects.Length; i++)
        {
            // The key comes from the lowercased code, so "EN" gives "language_name_en". Both
            // labels receive the same text.
            languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("language_name_" + languages[i].ToLower());
            languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().text = Localization.Localize("language_name_" + languages[i].ToLower());
        }
    }

    public void UpdateLanguage(string language = null)
    {
        // With no argument, the highlight falls back to Localization.instance.currentLanguage
        // rather than to LanguageManager's value.
        currentLanguage = (language == null) ? Localization.instance.currentLanguage : language;
        for (int i = 0; i < languages.Count; i++)
        {
            if (currentLanguage.Equals(languages[i]))
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(true);
            }
            else
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(false);
            }
        }
    }

    public void ChangeLanguage()
    {
        AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;

        // When the pending choice equals the active language, confirming does nothing and makes no
        // backend call.
        if (currentLanguage != LanguageManager.instance.CurrentLanguage)
        {
            LanguageManager.instance.SetLanguage(currentLanguage);

            if(!String.IsNullOrEmpty(account.UserId.ToString()))
            {
                account.SetValue("language", currentLanguage);
    
                var filed = new Dictionary<string, string>() { { "column", "Idioma" }, { "value", currentLanguage }, { "type", "STRING" } };
                var list = new List<object>() { filed };
    
                // The culture reloads only if the backend reports success. LanguageManager has
                // already switched by this point whatever the result.
                BackendMethods.SetUserInfo(account.UserId.ToString(), list, (ok, result) => 
                {
                    if (ok)
                    {
                        string country = account.GetValue("country") as string;
                        Localization.instance.LoadCulture(currentLanguage, country);
                    }
                });
            }
        }
    }
}
