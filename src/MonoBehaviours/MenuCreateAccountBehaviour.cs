using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CyteTec.Localization;
using UnityEngine;

/// <summary>
/// Clase para la pantalla MenuCreateAccount
/// </summary>
public class MenuCreateAccountBehaviour : MonoBehaviour
{
	/// <summary>
	/// Postprocess entries for a registered account creation, keyed by step name. GetCommonPostpro
	/// and GetPostpro hand out these same inner dictionaries, so changing one at runtime changes
	/// every later request.
	/// </summary>
	public static readonly Dictionary<string, Dictionary<string, string>> POSTPRO_CREATE_REGISTRANT = new Dictionary<string, Dictionary<string, string>>()
    {
        {"GetRewards", new Dictionary<string, string>()
			{ {"gameName", AlbeRixConfig.GameName}, {"motive", ConsecutionMotiveV3.prize.ToString()}, {"situation", RewardSituation.singedin.ToString()},
				{"engine", "AlbeRix"}, {"context_version", "3.0"}, {"version", "3.1"}}},
        {"RegisterToCRM", new Dictionary<string, string>()},
    };
	public static readonly Dictionary<string, Dictionary<string, string>> POSTPRO_CREATE_ANONYMOUS = new Dictionary<string, Dictionary<string, string>>();
	
	/// <summary>
	/// Returns the common entries plus "RegisterToCRM". The dictionary copy is shallow: the outer
	/// map is new, but the inner maps are the shared static ones, so only add keys to the outer
	/// map.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> GetPostpro(string gender)
	{
		var commonPostpro = new Dictionary<string, Dictionary<string, string>>(GetCommonPostpro(gender));
		commonPostpro["RegisterToCRM"] = POSTPRO_CREATE_REGISTRANT["RegisterToCRM"];
		return commonPostpro;
	}

	/// <summary>
	/// Builds a new outer map on each call. "GetRewards" is the shared static entry, while
	/// "SetUserInfo" is rebuilt with the default avatar for the given gender.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> GetCommonPostpro(string gender)
	{
		return new Dictionary<string, Dictionary<string, string>>()
        {
            { "GetRewards", POSTPRO_CREATE_REGISTRANT["GetRewards"]},
            { "SetUserInfo", new Dictionary<string, string>() { {"avatar",  AlbeRixConsts.GetAvatarDefault(gender)}, {"version", "3.1"} }},
        };
	}

	/// <summary>
	/// Inputs de la pantalla
	/// </summary>
	private UIInput userNameInput, passwordInput, emailInput;

	/// <summary>
	/// Referencia al objeto visual parcial del area interior
	/// </summary>
	private GameObject innData;

	/// <summary>
	/// Referencia al objeto visual parcial del boton de facebook
	/// </summary>
	private GameObject bFacebook;

	/// <summary>
	/// Control de valor de inputs para su actualizacion
	/// </summary>
	private List<UIInput> inputsErrorShow;

	/// <summary>
	/// Control de actualizacion de valor de inputs
	/// </summary>
	private bool resetInputs;

	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama durante la carga del objeto
	/// </summary>
	private void Awake()
	{
		userNameInput = transform.FindChild("AreaInternal/Username").GetComponent<UIInput>();
		passwordInput = transform.FindChild("AreaInternal/Password").GetComponent<UIInput>();
		emailInput = transform.FindChild("AreaInternal/Email").GetComponent<UIInput>();
		GetUserDependantReferences();

		// Inicializacion de los inputs para posterior control
		inputsErrorShow = new List<UIInput>();

		//Reseteamos los datos por defecto de los inputs
		ResetDefaultInputs();
		
		// Esto es un poco chapucero pero de momento de es lo mejor que he ideado, se debe hacer en el Awake tras los resets
		// de lo contrario se vera el reset
		this.resetInputs = false;
		// Ending true makes the first OnEnable clear the typed text once. Later activations only
		// clear it after OnLoggedInOrOut sets the flag again.
		this.resetInputs = true;
	}

	/// <summary>
	/// Metodo que obtiene referencias dependientes del usuario
	/// </summary>
	private void GetUserDependantReferences()
	{
		// Asignacion de variables para controlar los cambios en la UI
		innData = transform.FindChild("AreaInternal").gameObject;
		bFacebook = transform.FindChild("bFacebook").gameObject;
	}

	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama al activar el objeto
	/// </summary>
	private void OnEnable()
	{
		// Defaults are refilled before subscribing. The subscriptions only last while the object
		// is enabled, so a language change on another screen does not touch these inputs.
		ResetDefaultInputs();
		CyteTec.Localization.Localization.onLanguagesChanged += ResetDefaultInputs;
		// Each += adds another invocation and each -= removes one. CreateAccountResponseHandler
		// can add this same handler again.
		Backend.onBackendStateChange += OnBackendStateChanged;
		
		// Reseteamos los errores ya que no se puede haber llegado en este punto si existen errores en pantalla
		ResetErrors();

		// Chequeamos las variables para determinar si se deben actualizar los inputs
		if (resetInputs)
		{
			// Cleared before ResetInputs, so the wipe happens once per request and not on every
			// activation.
			resetInputs = false;
			ResetInputs();	
		}
		
		// Controlamos la visibilidad del boton de facebook y de creacion de cuenta por el flujo de backend
		UpdateWindow();
	}

	/// <summary>
	/// Metodo que controla la visibilidad del boton Facebook y area de creacion de cuenta por el flujo de backend
	/// </summary>
	private void UpdateWindow ()
	{
		// Each path is hidden once the account is already registered by it: a Facebook-linked
		// account loses the Facebook button, and an inn account loses the form.
		bFacebook.SetActive(!Backend.instance.IsRegisterBy(RegisterType.fb));
		innData.SetActive(!Backend.instance.IsRegisterBy(RegisterType.inn));
	}

	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama al desactivar el objeto
	/// </summary>
	private void OnDisable()
	{
	    // Eliminamos la subscripcion a los cambios de idioma en el GameObject
		CyteTec.Localization.Localization.onLanguagesChanged -= ResetDefaultInputs;
		Backend.onBackendStateChange -= OnBackendStateChanged;
	}

	/// <summary>
	/// Metodo de volver a atras
	/// </summary>
	private void GoBack()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoBack();
	}

	/// <summary>
	/// Metodo que rellena con texto por defecto los campos input de email, clave y usuario
	/// </summary>
	private void ResetDefaultInputs()
	{
		// Takes the first device email containing "@", and the loop stops as soon as one is found.
		// An empty or email-less list leaves both fields on their localized placeholders.
		IList emails = DeviceInfo.GetEmails();

		var email = string.Empty;
		for (int i = 0; i < emails.Count && string.IsNullOrEmpty(email); i++)
		{
			email = emails[i].ToString().IndexOf("@") != -1 ? emails[i].ToString() : string.Empty;
		}

		// The text before the first "@" becomes the suggested user name.
		string defaultUserName = !string.IsNullOrEmpty (email) ? email.Substring (0, email.IndexOf ("@")) : string.Empty;

		//Establecemos los valores por defecto
		userNameInput.defaultText = CyteTec.Localization.Localization.Localize("USUARIO");
		// A suggested name first shows as the placeholder. userNameGenerate then asks the backend
		// and either replaces it with a numbered variant or reverts to "USUARIO".
		if (! string.IsNullOrEmpty (defaultUserName)) {
			userNameInput.defaultText = defaultUserName;
			userNameGenerate (defaultUserName);
		}
		emailInput.defaultText = !string.IsNullOrEmpty (email) ? email : CyteTec.Localization.Localization.Localize ("EMAIL");
		passwordInput.defaultText = CyteTec.Localization.Localization.Localize("CONTRASEÑA");
	}

	/// <summary>
	/// Cuts the name to MAX_USERNAME_LENGTH, then applies three digit changes. A name two
	/// characters under the limit gets two digits appended, and then the character three from the
	/// end is replaced.
	/// </summary>
	private void userNameGenerate(string name){
		string defaultName = name;
		int lastRandomChar = 3;
		while (defaultName.Length > AlbeRixConsts.MAX_USERNAME_LENGTH) {
			defaultName = defaultName.Substring (0,defaultName.Length-1);
		}
		for (int num=1; num <= lastRandomChar; num++) {
			defaultName = changeCharForRandom (defaultName, num);
		}
		
		// defaultName and lastRandomChar are passed into the callback as values, so each retry
		// carries its own counter.
		BackendMethods3.EntityKeyAvailable (AlbeRixConfig.Community, defaultName, (result, message) => userNameModified(result, message, defaultName, lastRandomChar));
	}

	private void userNameModified(bool result, BackendResponse message, string defaultName, int lastRandomChar){
		// Retries while the counter is below 11. Starting from 3, that allows eight regenerated
		// names, and the reply for the name built with counter 11 falls to the else branch. A
		// failed request also restores the localized placeholder.
		if (result && lastRandomChar < 11) {
			// The cast expects the response to carry a boxed bool under "available".
			if ((bool)message.Response ["available"]) {
				userNameInput.defaultText = defaultName;
				// Fills both placeholder and text, so the free name is submitted unless the user
				// edits it.
				userNameInput.text = defaultName;
			} else {
				lastRandomChar ++;
				defaultName = changeCharForRandom (defaultName, lastRandomChar);
				BackendMethods3.EntityKeyAvailable (AlbeRixConfig.Community, defaultName, (nextResult, nextMessage) => userNameModified(nextResult, nextMessage, defaultName, lastRandomChar));
			}
		} else {
			userNameInput.defaultText = CyteTec.Localization.Localization.Localize("USUARIO");
		}
	}

	/// <summary>
	/// Range with integer bounds excludes the maximum, so the digit is 0 to 8. Below the limit the
	/// digit is appended. At the limit, the character charNumber places from the end is looked up
	/// and every occurrence of it in the name is replaced, so more than one position can change.
	/// charNumber must not exceed the name length, or Substring throws.
	/// </summary>
	private string changeCharForRandom(string defaultName, int charNumber){
		string randomChar = UnityEngine.Random.Range (0, 9).ToString ();
		
		if (defaultName.Length < AlbeRixConsts.MAX_USERNAME_LENGTH) {
			defaultName = string.Format ("{0}{1}", defaultName, randomChar);
		} else {
			defaultName = defaultName.Replace(defaultName.Substring(defaultName.Length - charNumber,1), randomChar);
		}
		return defaultName;
	}

	private bool HasBackendConnection()  {
		// Relies on BackendState being ordered, with every state below CONNECTED meaning no usable
		// link.
		if (PerpetuousObjectBehaviour.Instance.Backend.State < Backend.BackendState.CONNECTED) {
			MessagePopupPredefined.ShowConnectionTrial((action) => {});
			
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Metodo para realizar la creacion de Cuenta
	/// </summary>
	private void CreateAccount()
	{
		// Reseteamos los errores ya que no se puede haber llegado en este punto si existen errores en pantalla
		ResetErrors();
		
		// Validamos los dos inputs y realizamos la creacion de Cuenta
		if (Validate() && HasBackendConnection())
		{
			string userName = userNameInput.text;
			string email = emailInput.text;
			string password = passwordInput.text;

			// OnProgressBarUpdated moves to MainMenu once the remote progress reaches 1.
			ICollection<InProgressObjects> progress = new LinkedList<InProgressObjects>();
			progress.Add (PerpetuousObjectBehaviour.Instance.Account.ProgressRemote);
			PerpetuousObjectBehaviour.Instance.progressHUD.Show(progress);
			PerpetuousObjectBehaviour.Instance.progressHUD.progressBar.onProgressBarUpdated += OnProgressBarUpdated;

			// There are three flows. A solitary session creates a new user, a Facebook-registered
			// one converts to inn, and any other converts the current inn user by its userId.
			if (Backend.instance.IsSolitary ()) {
				PerpetuousObjectBehaviour.Instance.WaitPopup.Show ();
				// AffiliateId defaults to 0 when the config has no value, and the country is
				// always sent as "ES".
				int affiliate = ConfigAsset.Instance.GetValue<int>("AffiliateId", 0);
				string country = "ES";
				var language = LanguageManager.instance.CurrentLanguage;
				var gender = PerpetuousObjectBehaviour.Instance.Account.GetValue("gender").ToString();
				// ToInnConvertResponse runs first, so field errors and account loading happen
				// before the connection handling in CreateAccountResponseHandler.
				BackendMethods.CreateUserInn (userName, email, affiliate, country, password, language, gender, GetCommonPostpro(gender), (okCreate, messageCreate) => {
					ToInnConvertResponse (okCreate, messageCreate);
					CreateAccountResponseHandler(okCreate,messageCreate);
					PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
					PerpetuousObjectBehaviour.Instance.WaitPopup.Hide ();
				});
			} else if(Backend.instance.IsRegisterBy(RegisterType.fb)) {
				string fbUserId = FB.UserId;
				string fbToken =FB.AccessToken;
				// long.Parse throws if FB.AppId is empty or not numeric.
				long appId = long.Parse (FB.AppId);
				string community = AlbeRixConfig.Community;
				BackendMethods.ConvertFbToInn(userName, email, password, fbToken, appId, fbUserId, community, (okCreate, messageCreate) =>{
					ToInnConvertResponse(okCreate, messageCreate);
					CreateAccountResponseHandler(okCreate,messageCreate);
					PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
				});
			} else {
				PerpetuousObjectBehaviour.Instance.WaitPopup.Show();
				string userId = PerpetuousObjectBehaviour.Instance.Account.GetValue("userId").ToString();
				string community = AlbeRixConfig.Community;
				BackendMethods.ConvertInnToInn (userId, userName, email, password, community, (okCreate, messageCreate) => {
					ToInnConvertResponse(okCreate, messageCreate);
					CreateAccountResponseHandler(okCreate, messageCreate);
				});
			}
		}
	}

	/// <summary>
	/// Metodo de evento para procesar la respuesta de creacion de cuenta
	/// </summary>
	/// <param name="ok">Si es true siginifa que se ha procesado correctamente</param>
	/// <param name="response">Respuesta con el error especificado</param>
	private void CreateAccountResponseHandler(bool ok, BackendResponse response) {
		// Every failure shows the connection popup. Only NO_CONNECTION also subscribes for an
		// automatic retry, and closing the popup removes that subscription.
		if (! ok) {
			if(response.Error.code == (int)BackendErrorsTypes.NO_CONNECTION) {
				// Controlamos cuando tengamos backend de nuevo
				Backend.onBackendStateChange += OnBackendStateChanged;
			}
			
			MessagePopupPredefined.ShowConnectionTrial((action) => {
				// De-controlamos el evento ya que vuelve a backend atras
				Backend.onBackendStateChange -= OnBackendStateChanged;						
			});
		}
	}

	private void ActionConvertResponse(object sender,System.EventArgs e) { 
		PerpetuousObjectBehaviour.Instance.MenuController.GoBack ();
	}
	
	/// <summary>
	/// Status 0 means success, and 1, 2, 4 and 5 map to field errors. Any other status, or a failed
	/// call, only hides the wait popup and the progress HUD.
	/// </summary>
	private void ToInnConvertResponse(bool ok, BackendResponse response) {
		if (ok) {
			var responseV2 = response.Response;
			// The status must be a boxed int or the cast throws.
			int status = (int)responseV2 ["status"];
			if (status == 0) {
				// Inn quiere refrescar data.
				if (! Backend.instance.IsSolitary ()) {
					// A non-solitary session already has a user, so it is rebooted and refreshed.
					// A solitary one loads the new userId returned by the backend.
					PerpetuousObjectBehaviour.Instance.Account.DoReboot ();
					PerpetuousObjectBehaviour.Instance.Account.RefreshRemote ();
				} else {
					PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += PerpetuousObjectBehaviour.Instance.OnAccountStateUpdatedRemote;
					PerpetuousObjectBehaviour.Instance.Account.SetValue ("userId", responseV2 ["userId"].ToString());
					// Parsing through ToString accepts the userId whatever numeric type the
					// response boxes it as.
					PerpetuousObjectBehaviour.Instance.Account.DoLoading (int.Parse(responseV2 ["userId"].ToString()));
				}
			} else if (status == 1) {
				ShowError (emailInput, "Email Repetido");
			} else if (status == 2) {
				ShowError (userNameInput, "Usuario Repetido");
			} else if (status == 4) {
				ShowError (emailInput, "EMAIL INCORRECTO");
			} else if (status == 5) {
				ShowError (emailInput, "Mail_doesnt_match");
			}
		}
		PerpetuousObjectBehaviour.Instance.WaitPopup.Hide ();
		PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
	}
	
	private void InnToFbConversionResponse(bool ok, BackendResponse response){
		// A failed call maps to -1, so it falls through to the connection popup.
		int status = ok ? (int)response.Response ["status"] : -1;
		if (status == 0) {
			// Inn quiere refrescar data.
			PerpetuousObjectBehaviour.Instance.Account.DoReboot ();
			PerpetuousObjectBehaviour.Instance.Account.RefreshRemote ();
			// Only a successful conversion records the Facebook link in GameStats.
			GameStats.Instance.Set("facebookLinked",1f); 
		} else if (status == 3) {
			ShowErrorButton (bFacebook, "fb_user_registered");
		} else if (status == 5) {
			ShowErrorButton (bFacebook, "mails_dont_match");
		} else {
			MessagePopupPredefined.ShowConnectionTrial(null);
		}
		PerpetuousObjectBehaviour.Instance.WaitPopup.Hide ();
		PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
	}
	
	private void BackendCreateResponse(bool okCreate, BackendResponse messageCreate){		
		int status = okCreate ? (int)messageCreate.Response ["status"] : -1;
		if (status == 0) {
			PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += PerpetuousObjectBehaviour.Instance.OnAccountStateUpdatedRemote;
			PerpetuousObjectBehaviour.Instance.Account.SetValue ("userId", messageCreate.Response ["userId"].ToString());
			// This direct cast requires "userId" to be boxed as an int.
			PerpetuousObjectBehaviour.Instance.Account.DoLoading ((int)messageCreate.Response ["userId"]);
			GameStats.Instance.Set("facebookLinked",1f); 
		} else if (status == 1) {
			ShowErrorButton (bFacebook, "Email Repetido");
		} else if (status == 2) {
			ShowErrorButton (bFacebook, "Usuario Repetido");
		} else if (status == 3) {
			ShowErrorButton(bFacebook, "fb_user_registered");
		} else {
			if(messageCreate.Error.code == (int)BackendErrorsTypes.NO_CONNECTION) {
				// Controlamos cuando tengamos backend de nuevo
				Backend.onBackendStateChange += OnBackendStateChanged;
			}
			MessagePopupPredefined.ShowConnectionTrial((action) => {
				// De-controlamos el evento ya que vuelve a backend atras
				Backend.onBackendStateChange -= OnBackendStateChanged;						
			});
		}
		PerpetuousObjectBehaviour.Instance.WaitPopup.Hide ();
		PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
	}
	
	private string GenerateUserName ()
	{
		string fbuserName="fbUser";
		// FB.UserId must be at least three characters long. The result is "fbUser" followed by its
		// first three characters.
		string component=FB.UserId.Substring(0, 3);
		fbuserName+=component;
		return fbuserName;
	}
	
	private void CreateAccountFB(){
		ICollection<InProgressObjects> progress = new LinkedList<InProgressObjects>();
		progress.Add (PerpetuousObjectBehaviour.Instance.Account.ProgressRemote);
		PerpetuousObjectBehaviour.Instance.progressHUD.Show(progress);
		PerpetuousObjectBehaviour.Instance.progressHUD.progressBar.onProgressBarUpdated += OnProgressBarUpdated;
		// A solitary session creates a new Facebook user with the common postprocess for the
		// stored gender. Otherwise the current account is converted and no postprocess is sent.
		if (PerpetuousObjectBehaviour.Instance.Backend.IsSolitary ()) {
			string gender = PerpetuousObjectBehaviour.Instance.Account.GetValueAs<string> ("gender");
			FacebookMethods.Instance.FacebookAction(FacebookActions.create_user, BackendCreateResponse, GetCommonPostpro(gender), null);
		} else {
			FacebookMethods.Instance.FacebookAction(FacebookActions.convert_user, InnToFbConversionResponse, null, null);
		}
	}

	/// <summary>
	/// Metodo del observador a los cambios de estado en el backend para la creacion de cuenta
	/// </summary>
	/// <param name="backend">Instancia de corresponde</param>
	/// <param name="previousState">Estado previo al actual</param>
	private void OnBackendStateChanged (Backend backend, Backend.BackendState previousState)
	{
		// Any drop below CONNECTED shows both connection popups.
		if (backend.State < Backend.BackendState.CONNECTED) {
			// Mostramos error si se desconecta
			MessagePopupPredefined.ShowConnectionTrial ((action) => {
			});
			
			MessagePopupPredefined.ShowNeedConnection();
			
		} else if (backend.State == Backend.BackendState.CONNECTED && previousState < Backend.BackendState.CONNECTED) {
			// Unsubscribes before retrying, so one reconnection triggers one CreateAccount. A new
			// NO_CONNECTION failure subscribes again.
			Backend.onBackendStateChange -= OnBackendStateChanged;		
			CreateAccount ();
		}
	}

	/// <summary>
	/// Metodo para validar los inputs de creacion de Cuenta
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool Validate()
	{
		// All three validations run before their results are combined, so every invalid field
		// shows its error in one pass.
		bool isEmailValid = ValidateEmail();
		bool isUserNameValid = ValidateUserName();
		bool isPasswordValid = ValidatePassword();

		return isEmailValid && isUserNameValid && isPasswordValid;;
	}

	/// <summary>
	/// Metodo para validar el nombre de usuario
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool ValidateUserName()
	{
		bool isValidUserName = true;
		
		if (string.IsNullOrEmpty (userNameInput.text)) {
			isValidUserName = false;
		} else {
			// Primero validamos expresion regular
			isValidUserName = Regex.IsMatch (userNameInput.text, @"^[a-zA-Z\d]{4,12}$");
			
			// Segundo el mismo pero contra el blacklist
			BlackList blackList = PerpetuousObjectBehaviour.Instance.BlackList.BlackList;
			// The pattern above allows 4 to 12 ASCII letters or digits, with no spaces or symbols.
			// A blacklist match rejects an otherwise valid name.
			var found = blackList.IsMatch (userNameInput.text);
			isValidUserName = isValidUserName && !found;
		}
		
		if (! isValidUserName) {
			ShowError(userNameInput, "USUARIO INCORRECTO");
		}
		
		return isValidUserName;
	}

	/// <summary>
	/// Metodo para validar el email
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool ValidateEmail()
	{
		// An empty field takes the default text, so a detected device email is accepted without
		// typing. The localized placeholder is then checked like any other text.
		if (string.IsNullOrEmpty (emailInput.text)) {
			emailInput.text = emailInput.defaultText;
		}

		// The final label must be 2 to 4 letters, so longer top-level domains are rejected.
		var isValidEmail = Regex.IsMatch (emailInput.text, @"^[_A-Za-z0-9-\+]+(\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9]+)*(\.[A-Za-z]{2,4})$");

		if (! isValidEmail) {
			ShowError(emailInput, "EMAIL INCORRECTO");
		}
		
		return isValidEmail;
	}

	/// <summary>
	/// Metodo para validar la clave
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool ValidatePassword()
	{
		// Uses the same 4 to 12 letters-or-digits rule as the user name, although the error key
		// only mentions the minimum.
		var isValidPassword = Regex.IsMatch (passwordInput.text, @"^[a-zA-Z\d]{4,12}$");

		if (! isValidPassword) {
			ShowError(passwordInput, "MINIMO 4 CARACTERES");
		}
		
		return isValidPassword;
	}

	/// <summary>
	/// Metodo que vuelve a poner la visibilidad de errores en false
	/// </summary>
	private void ResetErrors ()
	{
		HideError (userNameInput);
		HideError (emailInput);
      	HideError (passwordInput);
      	HideErrorButton(bFacebook);
	}

	/// <summary>
	/// Metodo que muestra el objeto grafico de error
	/// </summary>
	/// <param name="input">Objeto input de referencia</param>
	/// <param name="message">Mensaje de error a mostrar</param>
	private void ShowError (UIInput input, string message)
	{
		// Every input shows its message in a label named "lPassword" under "dataIncorrect",
		// whichever field it belongs to.
		input.transform.FindChild("dataIncorrect/lPassword").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize(message);
		SetError(input.transform.Find("dataIncorrect").gameObject, true);
	}
	
	/// <summary>
	/// Metodo que muestra el objeto grafico de error
	/// </summary>
	/// <param name="button">Objeto boton de referencia</param>
	/// <param name="message">Mensaje de Error</param>
	private void ShowErrorButton(GameObject button, string message){
		button.transform.FindChild ("fbError/Label").GetComponent<UILabel> ().text = CyteTec.Localization.Localization.Localize(message);
		SetError(button.transform.Find("fbError").gameObject, true);
	}

	/// <summary>
	/// Metodo que oculta el objeto grafico de error
	/// </summary>
	/// <param name="input">Input.</param>
	private void HideError (UIInput input)
	{
		SetError(input.transform.Find("dataIncorrect").gameObject, false);
	}
	private void HideErrorButton(GameObject button){
		SetError (button.transform.Find ("fbError").gameObject, false);
	}
	/// <summary>
	/// Metodo que cambia la visibilidad del objeto grafico de error
	/// </summary>
	/// <param name="errorGameObject">Error game object.</param>
	/// <param name="error">Error.</param>
	private void SetError(GameObject errorGameObject, bool error)
	{
		errorGameObject.SetActive(error);
	}

	/// <summary>
	/// Metodo que resetea los campos de texto
	/// </summary>
	private void ResetInputs ()
	{
		CleanInput (userNameInput, string.Empty);
		CleanInput (emailInput, string.Empty);
		CleanInput (passwordInput, string.Empty);
	}
	private void CleanInput(UIInput input, string text = "")
	{
		input.text = text;
	}

	/// <summary>
	/// Metodo que establece por defecto los checkbox para EVENT_LEGAL_TEXT y EVENT_LEGAL_PARENTAL
	/// </summary>
	/// <param name="checkbox">Checkbox a modificar</param>
	private void ResetCheckbox (UICheckbox checkbox)
	{
		//Establecemos el check por defecto en la pantalla principal
		checkbox.isChecked = checkbox.startsChecked;
	}
	
	private void ReturnLoginButton()
	{
		// Quitamos errores y volvemos al login
		ResetErrors();
		PerpetuousObjectBehaviour.Instance.MenuController.GoBack();
	}
	private void OnLoggedInOrOut(object sender, EventArgs args)
	{
		// The next OnEnable clears the typed text.
		resetInputs = true;
	}

	void GoToLogin ()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen ("./MenuLogin");
	}
	void GoToLegal ()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup ("LegalMenu");
	}
	void GoToAdvantages ()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup ("AdvantagesMenu");
	}
	
	private void OnProgressBarUpdated (ProgressBarBehaviour instance, float progressBefore)
	{
		// Unsubscribes before navigating, so reaching 1 switches screen only once.
		if (1f <= instance.Progress) {
			instance.onProgressBarUpdated -= OnProgressBarUpdated;
			PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen ("MainMenu");
		}
	}
}
