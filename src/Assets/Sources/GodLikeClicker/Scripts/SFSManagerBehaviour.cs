/*
 * Keeps a SmartFox-style client component connected while the player's account is loaded, and
 * disconnected otherwise. Awake creates the SFS component and listens for its state changes, so
 * Init must come after Awake, or SfsClient is still null. Init configures the client from the
 * config values, then follows account updates. When the client reports LOGGED, it joins the lobby.
 */
using UnityEngine;
using System.Collections.Generic;
using AlriBex.Eventing;

public class SFSManagerBehaviour :  MonoBehaviour
{
    AccountBehaviour account;
    public SFS SfsClient
    {
        get;
        private set;
    }
    /// <summary>
    /// Last applied load state of the account; it starts false, so the first update that finds the
    /// account loaded triggers Connect.
    /// </summary>
    bool shouldBeJoined;


    public void Init(AccountBehaviour account)
    {
        this.account = account;
        this.SfsClient.SFSInit(
            new SFSInitData(new Dictionary<object, object>()
            {
                { SFSInitDataSetKey.url, AlbeRixConfig.SfsServer }, 
                { SFSInitDataSetKey.port, AlbeRixConfig.SfsPort },
                { SFSInitDataSetKey.protocol, AlbeRixConfig.SfsProtocol },
                { SFSInitDataSetKey.zone, AlbeRixConfig.SfsZone },
                { SFSInitDataSetKey.room, AlbeRixConfig.SfsRoom },
                { SFSInitDataSetKey.extensionName, PerpetuousObjectBehaviour.Instance.GamePrivateConfig.SFSExtensionName },
                { SFSInitDataSetKey.extensionClassName, PerpetuousObjectBehaviour.Instance.GamePrivateConfig.SFSExtensionClassName }
            })
        );
        this.account.onAccountStateUpdated += OnAccountStateUpdated;
        // Applies the current account state at once instead of waiting for the next event; the
        // handler ignores the previous-state argument.
        OnAccountStateUpdated(this.account, AccountBehaviour.AccountState.None);
    }

	// Use this for initialization
	void Awake()
    {
	    this.SfsClient = this.gameObject.AddComponent<SFS>();
        this.shouldBeJoined = false;

        this.SfsClient.onSFSStateChanged += OnSFSStateChanged;
	}
    
    private void OnAccountStateUpdated(AccountBehaviour account, AccountBehaviour.AccountState stateBefore)
    {
        bool shouldBeConnected = account.IsLoaded;
        
        // Acts only on a change, so repeated updates with the same load state neither reconnect
        // nor disconnect again.
        if(this.shouldBeJoined != shouldBeConnected)
        {
            this.shouldBeJoined = shouldBeConnected;

            if (shouldBeConnected)
            {
                // The profile is set before Connect so the client has it during login.
                this.SfsClient.localUserProfile = account.UserProfile;
                
                this.SfsClient.Connect(GetSFSUserName());
            }
            else
            {
                this.SfsClient.Disconnect();
            }
        }
    }

    string GetSFSUserName()
    {
        return this.account.UserId.ToString();
    }

    private void OnSFSStateChanged(SFS sfs, SFS.SFSState previousState)
    {
        if(SFS.SFSState.LOGGED == sfs.State)
        {
            sfs.JoinLobby(null);
        }
    }
}
