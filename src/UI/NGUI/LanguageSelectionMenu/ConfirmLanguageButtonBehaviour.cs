/*
 * Applies the language picked in the selection menu two levels up the hierarchy, then leaves the
 * screen. It goes to the pre-login menu when the account is not Loaded and back to the previous
 * screen otherwise. If no menu is found, Awake hides the button.
 */
using UnityEngine;

public class ConfirmLanguageButtonBehaviour : MonoBehaviour
{
    private LanguageSelectionMenuBehaviour languageSelectionMenuBehaviour;

    void Awake()
    {
        languageSelectionMenuBehaviour = transform.parent.parent.GetComponent<LanguageSelectionMenuBehaviour>(); 
        if (languageSelectionMenuBehaviour == null)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetLanguage()
    {
        languageSelectionMenuBehaviour.ChangeLanguage();

        bool logged = (PerpetuousObjectBehaviour.Instance.Account.state == AccountBehaviour.AccountState.Loaded);
        if (!logged) 
        {
            PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MenuPrelogin");
        } 
        else 
        {
            PerpetuousObjectBehaviour.Instance.MenuController.GoBack();
        }
    }
}
