using System;
using UnityEngine;

public class ChatBlockerBehaviour : MonoBehaviour {

    public GameObject blockerConnectingGO;
    public GameObject blockerRetryGO;

    void Awake()
    {        
        if (blockerConnectingGO == null)
        {
            blockerConnectingGO = transform.Find ("BlockerConnecting").gameObject;
            if (blockerConnectingGO == null) throw new ArgumentNullException("blockerConnectingGO");
        }
        
        if (blockerRetryGO == null)
        {
            blockerRetryGO = transform.Find ("BlockerRetry").gameObject;
            if (blockerRetryGO == null) throw new ArgumentNullException("blockerRetryGO");
        }
    }


    void Start ()
    {
        HideBlockerRetry();

        SfsClient.onConnection += ConnectionSuccess;
        SfsClient.onConnectionError += ConnectionError;
    }

    void OnDestroy ()
    {
        SfsClient.onConnection -= ConnectionSuccess;
        SfsClient.onConnectionError -= ConnectionError;
    }

    void ShowBlockerConnecting()
    {
        blockerConnectingGO.SetActive(true);
    }

    void HideBlockerConnecting()
    {
        blockerConnectingGO.SetActive(false);
    }
    
    void ShowBlockerRetry()
    {
        blockerRetryGO.SetActive(true);
    }
    
    void HideBlockerRetry()
    {
        blockerRetryGO.SetActive(false);
    }

    void HideBlockers()
    {
        HideBlockerConnecting();
        HideBlockerRetry();
    }
    
    void Retry()
    {
        HideBlockerRetry();
        ShowBlockerConnecting();
    }
    
    SFS sfsClient;
    SFS SfsClient 
    {
        get 
        {
            if(sfsClient == null && PerpetuousObjectBehaviour.Instance != null) 
            {
                sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
            }
            return sfsClient;
        }
    }

    bool ConnectedSFS
    {
        get {
            return SfsClient.State == SFS.SFSState.JOINED;
        }
    }

    void ConnectionSuccess(object sender, SFSArgs a)
    {
        HideBlockers();
    }

    void ConnectionError(object sender, SFSArgs a)
    {
        HideBlockerConnecting();
        ShowBlockerRetry();
    }
}
