/*
 * Links the web player build with the page's script. It keeps one persistent instance and loads an
 * account by its numeric id. It then shows progress until loading finishes and opens the main
 * menu. On logout it calls the page's "returnLoginPage" function.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Requests;

using System;


public class WebUserLogin : MonoBehaviour
{
		private string userId;

	    private static  WebUserLogin _instance = null;
		public static  WebUserLogin instance 
		{
		    get{              return _instance;          }
		}



		void Awake()
		{


				// A newer instance takes over the static reference and destroys the previous
				// component. The logout listener is attached only in the web player.
				if(_instance == null)
				{
						_instance = this;
				}
		else        {            Destroy(_instance);          _instance = this;        }


				this.userId = String.Empty;
		if(Application.isWebPlayer){
				PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += onLogOut;
		}
				// We do not want it to be deleted entering the gameScene
				DontDestroyOnLoad(this.gameObject);
		}
	
	public void Login()
	{
	}
	
	public bool isConnectedFromWebPlayer(){
		return Application.isWebPlayer;
	}


	
	private void GetWebUserData(string userIdText)
	{
		// Text that is not a number leaves the id at 0, because TryParse writes 0 on failure. The
		// HUD tracks only the remote account progress.
		int _userId = 0;
		int.TryParse(userIdText, out _userId);
				PerpetuousObjectBehaviour.Instance.Account.DoLoading(_userId);
		
		ICollection<InProgressObjects> tasks = new LinkedList<InProgressObjects>();
		tasks.Add(PerpetuousObjectBehaviour.Instance.Account.ProgressRemote);
				
		PerpetuousObjectBehaviour.Instance.progressHUD.progressBar.onProgressBarUpdated +=OnProgressBarUpdated;
		
		PerpetuousObjectBehaviour.Instance.progressHUD.Show(tasks);		
	}
	
	//Recibe el llamado para hacer logout desde JS
	private void WebLogout(string name)
	{
				PerpetuousObjectBehaviour.Instance.LogOut();
	}

		private void onLogOut(AccountBehaviour account, AccountBehaviour.AccountState stateBefore)
		{
				if(account.state == AccountBehaviour.AccountState.LoggedOut)
				{
				Application.ExternalCall("returnLoginPage", string.Empty);
				}
		}
	
	private void OnProgressBarUpdated(ProgressBarBehaviour instance, float progressBefore)
	{
		// Unsubscribes once progress reaches 1, so the switch to the main menu happens only once
		// per load.
		if(instance.Progress >= 1f)
		{
			instance.onProgressBarUpdated -= OnProgressBarUpdated;
			PerpetuousObjectBehaviour.Instance.MenuController.GoToScreen("MainMenu");
		}
	}
}
