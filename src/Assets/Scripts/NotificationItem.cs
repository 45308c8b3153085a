/*
 * Builds the rows of a notifications popup for three kinds of notice: an item trade, an
 * achievement, and a user request with Accept/Cancel buttons. Each Notifications subclass keeps
 * its own data. In CreateInstance it hands that data and its OnActionDone callback to the matching
 * NotificationItem.NewInstance overload. NewInstance instantiates the prefab, fills its children
 * by path and returns the GameObject. When a request is answered, the row hides its buttons and
 * runs the chosen action. It then queues its onNotify task on the shared notifications queue once
 * and calls OnActionDone, so the notification is marked done.
 */
using System;
using CyteTec.Audio;
using CyteTec.Concurrent;
using UnityEngine;
using CyteTecGUI.Localization;
using CyteTecGUI.Image;


/// <summary>
/// A trade shows two images and never shows buttons, and its Notify does nothing, so it queues no
/// task.
/// </summary>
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
        // Drops onNotify as well, so nothing is left for a later Notify to queue.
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

    /// <summary>
    /// Queues onNotify at most once: the field is cleared after enqueueing, so a second call finds
    /// null and does nothing.
    /// </summary>
    public override void Notify()
    {
        if (onNotify != null)
        {

            // A new TaskAction with the same action and parameters is queued, not the stored
            // object itself.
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
        // Starts not done, so the first CreateInstance can show the buttons.
        isDone = false;
    }

    public override GameObject CreateInstance()
    {
        // Buttons show only while not done and an accept action exists. For example, onAccept set
        // and isDone false gives true; once OnActionDone sets isDone, a rebuilt row gets false and
        // shows the request without buttons.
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
        // Unlike the other two kinds, onNotify is kept here; the row that was answered clears its
        // own copy after queueing it.
        isDone = true;
    }

    public override void Notify()
    {
    }


}

/// <summary>
/// A row of the notifications popup (prefab NotificationsPopup/NotificationItem): its message, image,
/// and the Accept/Cancel buttons (UIButtonMessage to Accept/Cancel) when it asks for an answer.
/// </summary>
public class NotificationItem : MonoBehaviour
{
    /// <summary>
    /// Path inside a Resources folder, loaded by Resources.Load in Create.
    /// </summary>
    public const string PREFAB = "NotificationsPopup/NotificationItem";

    private Action onAccept;
    private Action onCancel;
    private TaskAction onNotify;
    private Action onActionDone;

    /// <summary>
    /// All three NewInstance overloads start here; the Buttons child is shown only when showButtons
    /// is true.
    /// </summary>
    private static NotificationItem Create(string message, bool showButtons, Action onActionDone)
    {
        GameObject go = (GameObject)GameObject.Instantiate(Resources.Load(PREFAB));
        NotificationItem item = go.GetComponent<NotificationItem>();
        item.onActionDone = onActionDone;
        item.SetText("Message", message);
        item.SetActive("Buttons", showButtons);
        return item;
    }

    /// <summary>
    /// An item traded: the images of the object received and of the one given.
    /// </summary>
    public static GameObject NewInstance(string message, string receivedTexture, string offeredTexture, Action onActionDone)
    {
        NotificationItem item = Create(message, false, onActionDone);
        item.SetImage("Received", receivedTexture);
        item.SetImage("Offered", offeredTexture);
        return item.gameObject;
    }

    /// <summary>
    /// An achievement: its image, with the laurel or not.
    /// </summary>
    public static GameObject NewInstance(string texture, string message, bool showLaurel, TaskAction onNotify, Action onActionDone)
    {
        NotificationItem item = Create(message, false, onActionDone);
        item.SetImage("Icon", texture);
        item.SetActive("Laurel", showLaurel);
        return item.gameObject;
    }

    /// <summary>
    /// A user's request: name, level and avatar, and when showButtons the Accept/Cancel buttons;
    /// an answer runs onAccept/onCancel, then queues onNotify (read) on the notifications queue.
    /// </summary>
    public static GameObject NewInstance(string message, int userId, string userName, string urlAvatar, int level,
        bool showUser, bool showButtons, Action onAccept, Action onCancel, TaskAction onNotify, Action onActionDone)
    {
        NotificationItem item = Create(message, showButtons, onActionDone);
        item.onAccept = onAccept;
        item.onCancel = onCancel;
        item.onNotify = onNotify;
        item.SetActive("User", showUser);
        item.SetText("User/Name", userName);
        item.SetText("User/Level", level.ToString());
        item.SetImage("User/Avatar", urlAvatar);
        return item.gameObject;
    }

    private void Accept()
    {
        Answer(onAccept);
    }

    private void Cancel()
    {
        Answer(onCancel);
    }

    /// <summary>
    /// The Buttons child is hidden first, before the action runs. Then onNotify is queued once and
    /// cleared, and onActionDone comes last, so the owner is marked done only after the answer has
    /// been handled.
    /// </summary>
    private void Answer(Action action)
    {
        SetActive("Buttons", false);
        if (action != null)
        {
            // A null action is allowed; the answer still hides the buttons, queues onNotify and
            // reports done.
            action();
        }
        if (onNotify != null)
        {
            PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue.EnqueueTask(
                new Task(this, new TaskAction(onNotify.action, onNotify.parameters)));
            onNotify = null;
        }
        if (onActionDone != null)
        {
            onActionDone();
        }
    }

    private void SetText(string path, string text)
    {
        // A missing child is skipped silently, so a prefab without one of these paths still
        // builds.
        Transform part = transform.FindChild(path);
        if (part != null)
        {
            part.GetComponent<UILabel>().text = text;
        }
    }

    private void SetActive(string path, bool active)
    {
        Transform part = transform.FindChild(path);
        if (part != null)
        {
            part.gameObject.SetActive(active);
        }
    }

    private void SetImage(string path, string url)
    {
        Transform part = transform.FindChild(path);
        if (part != null)
        {
            // The texture arrives later through a callback, possibly after the row is destroyed.
            // The inner null check relies on Unity's overloaded == treating a destroyed Transform
            // as null.
            Texture2DCached.NewInstance(null, true).CacheUrl(url, (Texture texture) => {
                if (part != null)
                {
                    part.GetComponent<UITexture>().mainTexture = texture;
                }
            });
        }
    }
}
