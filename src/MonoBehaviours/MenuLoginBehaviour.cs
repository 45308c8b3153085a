using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clase para la pantalla MenuLogin
/// </summary>
public class MenuLoginBehaviour : MonoBehaviour
{
	const string PREFSKEY_LAST_USER = "last_user";
	private GameObject bFacebook;
	
	/// <summary>
	/// Stored in PlayerPrefs and saved on every write, so the last successful login survives
	/// restarts.
	/// </summary>
	private string LastUser {
		get {
			return PlayerPrefs.GetString(MenuLoginBehaviour.PREFSKEY_LAST_USER, string.Empty);
		}
		set {
			PlayerPrefs.SetString(MenuLoginBehaviour.PREFSKEY_LAST_USER, value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Inputs de la pantalla
	/// </summary>
	private UIInput userNameInput, passwordInput;

	/// <summary>
	/// Control de valor de inputs para su actualizacion
	/// </summary>
	private List<UIInput> inputsErrorShow;

	/// <summary>
	/// Accion a realizar en este ciclo de actualizacion
	/// </summary>
	private Action action;

	/// <summary>
	/// Accion actual
	/// </summary>
	private Action actionInProgress;

	/// <summary>
	/// Tiempo a esperar para lanzar la accion de nuevo
	/// </summary>
	public float retryIn;

	/// <summary>
	/// Referencia a la pantalla de retry que sale en caso de error.
	/// </summary>
	private GameObject retryPopup;

	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama en cada update del objeto
	/// </summary>
	private void Update()
	{
		// Runs the queued action once when nothing is in progress and the retry delay has run out.
		// While a call is pending, nothing happens. The countdown only runs while an action is
		// queued.
		if (null != action && null == actionInProgress && retryIn <= 0) {
			actionInProgress = action;
			actionInProgress.Invoke ();
		} else if (null != action && retryIn > 0) {
			// Time.deltaTime is scaled by Time.timeScale, so a lower time scale stretches the
			// delay, and at 0 it never expires.
			retryIn -= Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama durante la carga del objeto
	/// </summary>
	private void Awake()
	{
		userNameInput = transform.Find("Username").GetComponent<UIInput>();
		passwordInput = transform.Find("Password").GetComponent<UIInput>();
		bFacebook = transform.FindChild("bFacebook").gameObject;

		// Inicializacion de los inputs para posterior control
		inputsErrorShow = new List<UIInput>();
		
		// Inicializacion de uno de los dialogos de retry
		retryPopup = null;
	}

	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama al activar el objeto
	/// </summary>
	private void OnEnable()
	{
		// Defaults are set before subscribing, and the handler is removed in OnDisable, so only
		// the visible screen reacts to language changes.
		ResetDefaultInputs();
		// The user name is refilled from LastUser, and the password is always cleared.
		ResetInputs();
		ResetErrors();
		
		// Tenemos que volver a subscribirnos al evento de cambio de idioma cada vez que el objeto se habilite
		// para que cuando estemos en otro menu no se ejecute
		CyteTec.Localization.Localization.onLanguagesChanged += ResetDefaultInputs;
	}

	/// <summary>
	/// Metodo del ciclo de vida MonoBehaviour: Se llama al desactivar el objeto
	/// </summary>
	private void OnDisable()
	{
		// Eliminamos la subscripcion a los cambios de idioma en el GameObject
		CyteTec.Localization.Localization.onLanguagesChanged -= ResetDefaultInputs;
	}

	/// <summary>
	/// Metodo que rellena con texto por defecto los campos input de email, clave y usuario
	/// </summary>
	private void ResetDefaultInputs()
	{
		userNameInput.defaultText = CyteTec.Localization.Localization.Localize("USUARIO / EMAIL");
		passwordInput.defaultText = CyteTec.Localization.Localization.Localize("CONTRASEÑA");
	}

	/// <summary>
	/// Metodo para realizar el login mediante usuario y contraseña
	/// </summary>
	private void Login()
	{
		// Reseteamos los errores ya que no se puede haber llegado en este punto si existen errores en pantalla
		ResetErrors();

		if (Validate()) {
			PerpetuousObjectBehaviour.Instance.WaitPopup.Show();
			// Update picks this up on a later frame. The wait popup stays until a reply or the
			// retry popup hides it.
			action = DoLogin;
		}
	}

	/// <summary>
	/// Metodo que invoca el login del servidor
	/// </summary>
	private void DoLogin() {
		// Any state other than CONNECTED, including states above it, goes through Retry.
		if (Backend.instance.State != Backend.BackendState.CONNECTED) {
			Retry();
		} else {
			StartCoroutine(DoLoginCoroutine());
		}
	}

	/// <summary>
	/// Metodo que ejecuta el login del servidor
	/// </summary>
	IEnumerator DoLoginCoroutine() {
		yield return null;

		var username = userNameInput.text;
		var password = passwordInput.text;
		
		BackendMethods.DoLoginInn(username, password, (bool result, BackendResponse response) => {
			
			// Error code 2 stops retrying and marks the user field. Any other failure retries
			// every five seconds until it succeeds or the popup is closed.
			if(result) {
				LoginWithUser((int)response.Response["userId"]);
			} else if(response.Error.code == 2) { // Incorrect
				ResetActions();
				PerpetuousObjectBehaviour.Instance.WaitPopup.Hide();
				ShowError(userNameInput);
			} else {
				Retry();
			}
			
		});
	}

	/// <summary>
	/// Metodo para realizar el login
	/// </summary>
	/// <param name="userId">ID de usuario</param>
	private void LoginWithUser(int userId)
	{
		ResetActions();
		// Remembers what was typed, which may be a user name or an email.
		LastUser = userNameInput.text;
		PerpetuousObjectBehaviour.Instance.LogIn(userId);		
	}

	/// <summary>
	/// Metodo para realizar el login con la cuenta de Facebook
	/// </summary>
	private void FbLogin()
	{
		PerpetuousObjectBehaviour.Instance.WaitPopup.Show();
		
		FacebookMethods.Instance.FacebookAction(FacebookActions.login_fb, BackendLoginResponse, null, null);
	}
	
	private void BackendLoginResponse (bool result, BackendResponse response)
	{
		if (result) {
			LoginWithUser((int)response.Response ["userId"]);
		} else if (response.Error.code == 2) {  // Incorrect
			ResetActions();
			PerpetuousObjectBehaviour.Instance.WaitPopup.Hide();
			ShowErrorButton(bFacebook, "fb_user_not_found");
		} else {
			Retry();
		}
		// Only this Facebook path hides the progress HUD.
		PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
	}

	/// <summary>
	/// Metodo para retornar la clave y enviarla a email
	/// </summary>
	private void ResetPassword()
	{
		// Reseteamos los errores ya que no se puede haber llegado en este punto si existen errores en pantalla
		ResetErrors ();
		// Shown before validating, so an invalid name must hide it again.
		PerpetuousObjectBehaviour.Instance.WaitPopup.Show();

		// Validamos el input e iniciamos la consulta al backend
		if (ValidateUserName ()) {
			action = DoResetPassword;
		} else {
		    PerpetuousObjectBehaviour.Instance.WaitPopup.Hide();
		}
	}

	/// <summary>
	/// Metodo que realiza retorno de clave
	/// </summary>
	private void DoResetPassword() {
		if (Backend.instance.State != Backend.BackendState.CONNECTED) {
			Retry();
		} else {			
			string email = userNameInput.text; // Aqui lo llama email aunque sea user + email
			// The event is sent before the request, so it fires even when the reset fails.
			PerpetuousObjectBehaviour.Instance.NotifyEvent("resetpass", new BackendExtraData( new object[]{email}, null, null));
			BackendMethods.ResetPass(userNameInput.text, CyteTec.Localization.Localization.instance.currentLanguage, (bool result, BackendResponse resultMessage) => {
				if (result) {
					ResetActions();
					string messageValue = CyteTec.Localization.Localization.Localize ("check_inbox");
					// Closes the retry popup if an earlier attempt opened one, before showing the
					// success message.
					if (null != retryPopup) {
						PerpetuousObjectBehaviour.Instance.MenuController.Hide(retryPopup, MenuShownAs.Popup);
						retryPopup = null;
					}
					GameObject messagePopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
					messagePopup.GetComponent<MessagePopupBehaviour>().Show("success", messageValue, action => {
						PerpetuousObjectBehaviour.Instance.MenuController.Hide(messagePopup, MenuShownAs.Popup);
					}, "Aceptar");
				} else if(resultMessage.Error.message.Contains("Unknown")) {
					ResetActions();
					ShowError(userNameInput);
				} else {
					Retry();
				}
				PerpetuousObjectBehaviour.Instance.WaitPopup.Hide();
			});
		}

	}
	
	/// <summary>
	/// Metodo para validar los inputs del login
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool Validate()
	{
		bool isValidUserName = ValidateUserName();
		bool isValidPassword = ValidatePassword();

		return isValidUserName && isValidPassword;
	}
	
	/// <summary>
	/// Metodo para validar el nombre de usuario
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool ValidateUserName()
	{
		// Login only checks that the fields are not empty.
		bool ok = !string.IsNullOrEmpty (userNameInput.text);
		if (! ok) {
			ShowError (userNameInput);
		}
		return ok;
	}
	
	/// <summary>
	/// Metodo para validar la clave
	/// </summary>
	/// <returns>Devuelve true si es valido</returns>
	private bool ValidatePassword()
	{
		var ok = !string.IsNullOrEmpty (passwordInput.text);

		if (!ok) {
			ShowError (passwordInput);
		}
		
		return ok;
	}

	/// <summary>
	/// Metodo que vuelve a poner la visibilidad de errores en false
	/// </summary>
	private void ResetErrors()
	{
		HideError (userNameInput);
		HideError (passwordInput);
		HideErrorButton (bFacebook);
	}
	
	private void ResetInputs()
	{
	    ClearUserNameInput(); // Nombre de usuario esta establecido por defecto de forma diferente usandouna variable estatica
		CleanInput (passwordInput);
	}
	private void CleanInput(UIInput input)
	{
		input.text = string.Empty;
	}
	private void ClearUserNameInput()
	{
		// An empty stored value leaves the field's current text unchanged.
		if (! string.IsNullOrEmpty (LastUser)) {
			userNameInput.text = LastUser;		
		}
	}

	/// <summary>
	/// Metodo que muestra el objeto grafico de error
	/// </summary>
	/// <param name="input">Objeto input de referencia</param>
	private void ShowError(UIInput input)
	{
		SetError(input.transform.Find("dataIncorrect").gameObject, true);
	}
	/// <summary>
	/// Metodo que muestra el objeto grafico de error
	/// </summary>
	/// <param name="button">Objeto boton de referencia</param>
	/// <param name="message">Mensaje de error a mostrar</param>
	private void ShowErrorButton(GameObject button, string message){		
		button.transform.FindChild ("fbError/Label").GetComponent<UILabel> ().text = CyteTec.Localization.Localization.Localize(message);
		SetError(button.transform.Find("fbError").gameObject, true);
	}
	/// <summary>
	/// Metodo que oculta el objeto grafico de error
	/// </summary>
	/// <param name="button">Objeto boton de referencia</param>
	private void HideErrorButton(GameObject button) {
		SetError(button.transform.Find("fbError").gameObject, false);
	}
	/// <summary>
	/// Metodo que oculta el objeto grafico de error
	/// </summary>
	/// <param name="input">Objeto input de referencia</param>
	private void HideError(UIInput input)
	{
		SetError(input.transform.Find("dataIncorrect").gameObject, false);
	}
	
	/// <summary>
	/// Metodo que cambia la visibilidad del objeto grafico de error
	/// </summary>
	/// <param name="errorGameObject">GameObject que realiza la funcion de error</param>
	/// <param name="error">True Si queremos establecerlo en visible, false lo contrario</param>
	private void SetError(GameObject errorGameObject, bool error)
	{
		errorGameObject.SetActive(error);
	}

	private void ResetActions ()
	{
		action = null;
		actionInProgress = null;
	}

	private void Retry () {
		// Five seconds until Update invokes the queued action again. Clearing actionInProgress is
		// what lets it run.
		retryIn = 5f;
		actionInProgress = null;
		
		// Only one retry popup exists at a time. Closing it cancels the queued action and hides
		// the wait popup.
		if (null == retryPopup) {
			retryPopup = MessagePopupPredefined.ShowConnectionTrial ((action) => { 
				PerpetuousObjectBehaviour.Instance.WaitPopup.Hide();
				ResetActions();
				retryPopup = null;
			});
		}
	}
	
	private void GoToCreateAccount ()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen ("MenuCreateAccount");
	}
	
	private void OnProgressBarUpdated (ProgressBarBehaviour instance, float progressBefore)
	{
		if (1f <= instance.Progress) {
			instance.onProgressBarUpdated -= OnProgressBarUpdated;
			PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen ("MainMenu");
		}
	}
}
