using System;
using System.Collections;
using System.Collections.Generic;
using CyteTec.Localization;
using CyteTec.Utils;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public abstract class ChatBehaviour : MonoBehaviour 
{
    public event Action<int> OnNotReadMessage;
        
    public MoreInfoBehaviour moreInfoBehaviour;
    protected float bottomMargin = 50;

    private int count;

    private int mNumNotRead;

    protected UIDraggablePanel chatPanel;
    protected UIInput input;
    protected UILabel chatTitleLabel;
    
    protected GameObject chatTable;
    protected Transform clippingBG;
    protected Transform upperPanel;
    
    protected List<int> silencedUsers;
    
    public abstract void AddMessage(Sfs2X.Entities.User user, int userId, string name, int level, string message, bool isMe = false, string avatar = null, string country = null);

    protected abstract void RegisterEventListeners();
    protected abstract void GetSceneReferences();
    protected abstract void Send();
    protected abstract void ReleaseEventListeners();
    public abstract void ResizeChat();
    protected abstract void PublicChatInit();

    protected void Awake()
    {
        GetSceneReferences();
    }
    
    protected void Start()
    {
        count = 0;
        NumNotRead = 0;

        silencedUsers = new List<int>();

        RegisterEventListeners();
        PublicChatInit();

        upperPanel.gameObject.SetActive(false);
    }
    
    protected void OnEnable() 
    {
        NumNotRead = 0;

        if(chatTable != null) 
        {
            chatTable.GetComponent<UITablePositioned>().Reposition();
        }
    }
    
    public int NumNotRead
    {
        get { return mNumNotRead; }
        set 
        { 
            mNumNotRead = value; 

            if(OnNotReadMessage != null)
            {
                OnNotReadMessage(mNumNotRead);
            }
        }
    }
    
    public void Show()
    {
        gameObject.SetActive(true);
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
    public int Count {
        get { return count; }
        set { count++; }
    }
    
    public void SilenceUser(int userId)
    {
        if(!silencedUsers.Contains(userId))
        {
            silencedUsers.Add(userId);
        } 
    }
    
    public void CleanSilencedUsers()
    {
        silencedUsers.Clear();
    }

    public void CleanChatItems(Action onDone = null)
    {
        foreach (Transform child in chatTable.transform) 
        {
            Destroy(child.gameObject);
        }

        if(onDone != null)
        {
            onDone();
        }
    }

    void OnDestroy()
    {
        ReleaseEventListeners();
    }
    
    protected IEnumerator RepositionAtEndOfFrame()
    {
        yield return new WaitForSeconds(0.1f);
        chatTable.GetComponent<UITablePositioned>().Reposition();
    }

    protected void Reposition()
    {
        chatTable.GetComponent<UITablePositioned>().Reposition();
    }

    private SFS sfsClient;
    protected SFS SfsClient 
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
}
