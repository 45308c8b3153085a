/*
 * A main menu component that hides its easter egg button each time it is enabled and lets other
 * code subscribe to a ready event. OnMenuReady hides the progress HUD and then raises that event.
 * Awake must find the child "EasterEggButton" because OnEnable uses it.
 */
using UnityEngine;
using System;
using CyteTecGUI.Localization;
using System.Security.Cryptography;


public class MainMenuBehaviour : MonoBehaviour
{

    private GameObject EasterEggObj;

    event EventHandler onReady;

    void Awake()
    {
        // If the child is missing, FindChild returns null and reading gameObject throws.
        EasterEggObj = transform.FindChild("EasterEggButton").gameObject;
    }

    void OnEnable()
    {
        SetHudConfig();
        EasterEggObj.SetActive(false);
    }

    public static void SetHudConfig()
    {
    }

	public void RegisterOnReady(EventHandler onReadyHandler)
	{
		onReady += onReadyHandler;
	}

	public void UnregisterOnReady(EventHandler onReadyHandler)
	{
		onReady-= onReadyHandler;
	}

	public string GetLoadingMessage()
	{
		return "Cargando";
	}

	private string GetData(string gameelement)
	{
		BackendGameObjectInfo element = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[gameelement]; 

		// Returns empty when the element is missing; `as string` gives null when config is not a
		// string.
		return (element != null) ? element["config"] as string : string.Empty;
	}

    public void OnMenuReady( )
    {
		PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
		// The null check skips raising the event when nobody has subscribed.
		if (null != onReady) onReady(this, EventArgs.Empty);
    }

    private void QuickRound()
    {

    }

	public void ShowEasterEgg()
	{
	}


	private void Play()
    {
        PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("GamePlay");
    }

}
