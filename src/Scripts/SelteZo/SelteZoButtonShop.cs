/*
 * Opens the shop avatar screen on click, but only once game info has loaded. While loading is
 * pending, it shows the progress display, subscribes to game info state updates and runs the
 * handler once straight away. On a connection error, a failed load or success, the handler
 * unsubscribes and hides the display. It navigates only on success.
 */
using Beetle.MenuController;
using Beetle.Network;
using Beetle.Network.Request;
using Beetle.Util.Serialization;
using Beetle.Sound;
using Beetle.Util.Configuration;
using Beetle.Util.Localization;

using UnityEngine;

using BWF;

public class SelteZoButtonShop : MonoBehaviour {

    void OnClick()
    {
		GameInfoBehaviour instance = PerpetuousObjectBehaviour.Instance.GameInfo;

		// The shop need to get the game info first
		if(instance.state < GameInfoBehaviour.GameInfoState.Loaded) {
			PerpetuousObjectBehaviour.Instance.progressHUD.Show(instance.ProgressRemote);
			instance.onGameInfoStateUpdated += OnGameInfoStateUpdated;

			// Lanch first time
			OnGameInfoStateUpdated(instance, GameInfoBehaviour.GameInfoState.None);
		}
		// The game infos was loaded
		else {
			Go();
		}
	}

	private void Go() {
		PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("./ShopAvatarMenu");
	}

	/// <summary>
	/// A state at or above LoadingRemote that has neither failed nor reached Loaded keeps the
	/// subscription, so the handler waits for a later update.
	/// </summary>
	public void OnGameInfoStateUpdated(GameInfoBehaviour instance, GameInfoBehaviour.GameInfoState stateBefore)
	{
		// Connection error
		if(instance.State < GameInfoBehaviour.GameInfoState.LoadingRemote) {
			instance.onGameInfoStateUpdated -= OnGameInfoStateUpdated;
			PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
            MessagePopupPredefined.ShowNeedConnection();
		}
		// Has failed to load
		else if(instance.LoadingFailed) {
			instance.onGameInfoStateUpdated -= OnGameInfoStateUpdated;
			PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
            MessagePopupPredefined.ShowNeedConnection();
		}
		// Success to load
		else if(instance.State == GameInfoBehaviour.GameInfoState.Loaded) {
			instance.onGameInfoStateUpdated -= OnGameInfoStateUpdated;
			PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
			Go();
		}
	}
}
