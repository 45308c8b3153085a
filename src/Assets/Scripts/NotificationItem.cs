using System;
using CyteTec.Audio;
using CyteTec.Concurrent;
using UnityEngine;
using CyteTecGUI.Localization;
using CyteTecGUI.Image;


public class ItemTradedNotifications : Notifications
{

    private bool mbShowLaurel;
    private string receivedTexture;
    private string offeredTexture;


    public ItemTradedNotifications(string message, string receivedTexture, string offeredTexture)
        : base()
    {

        mMessage = message;
        this.receivedTexture = receivedTexture;
        this.offeredTexture = offeredTexture;
        mbShowLaurel = false;
    }

    public override GameObject CreateInstance()
    {


        return NotificationItem.NewInstance(mMessage, receivedTexture, offeredTexture,
                OnActionDone);
    }



    protected override void OnActionDone()
    {
        isDone = true;
        onNotify = null;
    }

    public override void Notify()
    {
    }


}

public class AchievementNotifications : Notifications
{
    private string mTexture;



    private bool mbShowLaurel;



    public AchievementNotifications(string texture, string message, bool showLaurel = false, TaskAction onNotify = null)
        : base()
    {


        mMessage = message;
        mTexture = texture;
        mbShowLaurel = showLaurel;

        this.onNotify = onNotify;

    }


    public override GameObject CreateInstance()
    {


        return NotificationItem.NewInstance(mTexture, mMessage, mbShowLaurel, onNotify,
                OnActionDone);
    }

    protected override void OnActionDone()
    {
        isDone = true;
        onNotify = null;
    }

    public override void Notify()
    {
        if (onNotify != null)
        {

            TaskAction taskAction = new TaskAction(onNotify.action, onNotify.parameters);

            PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue.EnqueueTask(new Task(this, taskAction));

            onNotify = null;

        }
    }


}


public class FriendshipNotifications : Notifications
{
    private int mUserId;
    private int mLevel;
    private string mName;
    private string mUrlAvatar;



    public FriendshipNotifications(string message, int userId, string username, int level, string urlAvatar, Action onAccept, Action onCancel, TaskAction onNotify)
        : base()
    {
        mMessage = message;
        mUserId = userId;
        mName = username;
        mLevel = level;
        mUrlAvatar = urlAvatar;
        this.onNotify = onNotify;
        this.onAccept = onAccept;
        this.onCancel = onCancel;
        isDone = false;
    }

    public override GameObject CreateInstance()
    {
        return NotificationItem.NewInstance(mMessage, mUserId, mName, mUrlAvatar,
                                                        mLevel,
                                                        true, (!isDone && onAccept != null),
                                                        onAccept,
                                                        onCancel,
                                                        onNotify,
                                                        OnActionDone);
    }

    protected override void OnActionDone()
    {
        isDone = true;
    }

    public override void Notify()
    {
    }


}
