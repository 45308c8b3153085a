/*
 * Drives the pre-login menu. On wake it finds the gender checkbox and the play-button label, and
 * it makes a random guest name that appears in the localized play-button text. The create-account
 * and login buttons store the chosen gender on the shared account and then open the matching
 * popup. Anonymous login registers the guest name with the backend and shows progress, then hands
 * the new user id to the account loader. The language handler is added in Start and removed in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using CyteTec.Localization;
using UnityEngine;

/// <summary>
/// Parte del menú:
/// 
/// Participar
/// nombre-generado
/// hombre | mujer
/// Iniciar
/// Registrarse
/// 
/// </summary>
public class MenuPreLoginBehaviour : MonoBehaviour
{
    #region Globals

    private UICheckbox maleCheckbox;
    private UILabel playBLabel;

    /// <summary>
    /// Static, so every instance reads the name set by the most recent Awake.
    /// </summary>
    public static string AnonymousNameGenerated { get; private set; }

    #endregion


    #region Unity Callbacks
    
    void Awake()
    {
        // Botones principales
        this.maleCheckbox = this.transform.FindChild ("Gender/CheckMale").gameObject.GetComponent<UICheckbox>();
        this.playBLabel = this.transform.FindChild("bPlay/Label").gameObject.GetComponent<UILabel>();
        //Setear Nombre Usuario de manera aleatoria
        AnonymousNameGenerated = GenerateDummyUserName();
    }
    
    void Start()
    {
        CyteTec.Localization.Localization.onLanguagesChanged += TranslatePlayButton;
    }
    
    void OnEnable()
    {
        // Awake has already set the label and the guest name by now, so the text is refreshed each
        // time the menu is shown.
        TranslatePlayButton ();
    }

    private void TranslatePlayButton()
    {
        // Text dependientes de componentes generados en codigo
        playBLabel.text = CyteTec.Localization.Localization.LocalizeMod("JUGAR_ANON", 0, new string[] { AnonymousNameGenerated });
    }
    #endregion

    #region Button Callbacks
    void CreateAccountButton()
    {
        // The gender is stored before the popup opens, and an unchecked box counts as female.
        PerpetuousObjectBehaviour.Instance.Account.SetValue ("gender", maleCheckbox.isChecked ? "m" : "f");
        PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup ("MenuCreateAccount");
    }

    void LoginButton()
    {
        PerpetuousObjectBehaviour.Instance.Account.SetValue ("gender", maleCheckbox.isChecked ? "m" : "f");
        PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup ("MenuLogin");
    }

    void AnonymousLogin()
    {
        AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
        string username = AnonymousNameGenerated;
        int affiliateId = AlbeRixConfig.AffiliateId;
        string countryId = "ES";
        string languageId = LanguageManager.instance.CurrentLanguage;
        string gender = maleCheckbox.isChecked ? "m" : "f";

        ICollection<InProgressObjects> progressList = new System.Collections.Generic.LinkedList<InProgressObjects>();
        progressList.Add(account.ProgressRemote);

        // This handler is attached on every attempt and detached on failure below; without the
        // detach, a retry would add it a second time.
        PerpetuousObjectBehaviour.Instance.progressHUD.progressBar.onProgressBarUpdated +=  PerpetuousObjectBehaviour.Instance.OnProgressBarUpdated;
        PerpetuousObjectBehaviour.Instance.progressHUD.Show(progressList);
       
        BackendMethods.CreateUserAnonymous(username, affiliateId, countryId, languageId, gender, 
            MenuCreateAccountBehaviour.GetCommonPostpro(gender), (okCreate, messageCreate) => {

			// A failed request maps to -1, so it takes the same path as any non-zero status.
			int responseCreate = okCreate ? (int)messageCreate.Response["status"] : -1 ;
            if(responseCreate == 0)//vale
            {
				int userId = (int)messageCreate.Response["userId"];
				// Subscribed before DoLoading so that the state changes raised by the loading
				// reach the login flow.
				PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += PerpetuousObjectBehaviour.Instance.OnAccountStateUpdatedRemote; // Para avanzar al siguiente estado del Login
                PerpetuousObjectBehaviour.Instance.Account.DoLoading(userId);
			}
			else
			{// Failed account creation
                PerpetuousObjectBehaviour.Instance.progressHUD.progressBar.onProgressBarUpdated -= PerpetuousObjectBehaviour.Instance.OnProgressBarUpdated;
                PerpetuousObjectBehaviour.Instance.progressHUD.Hide();

                MessagePopupPredefined.ShowNeedConnection(null);
			}
        });
    }
    
    #endregion

    void OnDestroy()
    {
        CyteTec.Localization.Localization.onLanguagesChanged -= TranslatePlayButton;
    }

    private static string GenerateDummyUserName()
    {
        string GuestUser = "GuestUser";
        System.Random random = new System.Random();
        // The upper bound of Next is exclusive, so number runs from 0 to 998, and the "000" format
        // pads it; for example, 7 gives "GuestUser007".
        int number = random.Next(0, 999);
        GuestUser += number.ToString("000");
        return GuestUser;
    }
}
