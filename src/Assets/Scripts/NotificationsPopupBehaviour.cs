using System;
using System.Collections.Generic;
using CyteTec.Concurrent;
using UnityEngine;

/// <summary>
/// The notifications popup (NotificationsPopup/NotificationsPopup): lists the notifications dealt so far
/// (NotificationDealer.NotificationList) as rows under "Grid", each notified as read when shown.
/// Instance is the popup while it is shown, else null.
/// </summary>
public class NotificationsPopupBehaviour : MonoBehaviour
{
    public static NotificationsPopupBehaviour Instance { get; private set; }

    private UIGrid grid;

    void Awake()
    {
        grid = transform.FindChild("Grid").GetComponent<UIGrid>();
    }

    void OnEnable()
    {
        Instance = this;
        ShowNotifications(PerpetuousObjectBehaviour.Instance.NotificationChecker.NotificationDealer.NotificationList);
    }

    void OnDisable()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ShowNotifications(List<Notifications> notifications)
    {
        while (grid.transform.childCount > 0)
        {
            Transform child = grid.transform.GetChild(0);
            child.parent = null;
            Destroy(child.gameObject);
        }
        int count = 0;
        foreach (Notifications notification in notifications)
        {
            GameObject row = notification.CreateInstance();
            row.name = string.Format("{0:000}_Notification", count++);
            row.transform.parent = grid.transform;
            row.transform.localPosition = Vector3.zero;
            row.transform.localScale = Vector3.one;
            notification.Notify();
        }
        grid.Reposition();
    }

    /// <summary>
    /// An achievement got: its image and text.
    /// </summary>
    public static void AddNotification(string texture, string text, TaskAction onNotify, Action<Notifications> onCreated)
    {
        onCreated(new AchievementNotifications(texture, text, false, onNotify));
    }

    /// <summary>
    /// A user's request to be answered: the user's name, level and avatar are loaded first.
    /// </summary>
    public static void AddNotification(string message, int userId, Action onAccept, Action onCancel, TaskAction onNotify,
        Action<Notifications> onCreated)
    {
        GameInfoBehaviour gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;
        int pointsId = gameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints);
        UserInfo user = new UserInfo();
        user.LoadInfo3(userId, pointsId, AlbeRixConfig.GameName, AlbeRixConfig.ProgIdPoints, "achievement",
            BackendRankingPeriodType.global, (bool ok) => {
                var points = user.GetValue(pointsId.ToString()) as Dictionary<string, object>;
                int level = points != null ? (int)FenroRel.GetLevel(Convert.ToInt32(points["amount"])) : 0;
                onCreated(new FriendshipNotifications(message, userId, user.GetValue("username") as string, level,
                    user.GetValue("avatar") as string, onAccept, onCancel, onNotify));
            });
    }
}
