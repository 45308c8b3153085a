/*
 * Routes each backend notification by type to a handler that updates account state, shows a
 * message popup or queues an entry for the notifications popup. Entries go to the front of
 * mNotifications, and NotificationsPopupBehaviour redraws the list when it exists. Friendship and
 * achievement entries carry a TaskAction that marks the notification as notified, calls
 * RemoveItemToRead and broadcasts the entry on the notifications task queue. That action reads the
 * entry under "item", which the AddNotification callback stores, so it depends on that callback
 * having run first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Alberix.BackendNotification;
using CyteTec.Concurrent;
using CyteTec.Application;
using CyteTec.Time;

public class NotificationDealer
{
    private const string MESSAGE_TEXT = "text";

    /// <summary>
    /// Key under which the source notification is stored in each TaskAction's parameters, so the
    /// deferred action can mark that notification by Id.
    /// </summary>
    private const string CONFIRMATION_NOTIFICATION = "notification";

    //ACTION
    private const string ACTION_SEND_RECEIVER = "receiver";
    private const string ACTION_SEND_METHOD = "method";
    private const string ACTION_SEND_PARAMETER = "parameter";
    /// <summary>
    /// Parameter keys read by the ActionReceiver methods at the end of the class: ActionGoToWeb
    /// reads the address, ActionGetReward checks the reward id.
    /// </summary>
    private const string ACTION_WEB_URL = "url";
    private const string ACTION_REWARD_ID = "rewardId";

    /// <summary>
    /// Newest entry first, since handlers insert at index 0; PerpetuousObjectBehaviour.DoLogOut
    /// clears it through NotificationList.
    /// </summary>
    private List<Notifications> mNotifications;
    public List<Notifications> NotificationList
    {
        get { return this.mNotifications; }
    }

    public NotificationDealer()
    {
        this.mNotifications = new List<Notifications>();
    }

    public void DealWithNotification(BackendNotification notification)
    {
        // Unread notifications raise the pending count on arrival, before dispatch, whatever their
        // type; a notification already marked as notified does not.
        if (!notification.Notified)
        {
            SelteZoNotificationsPending.Instance.AddPendingItem();
        }

        IDictionary configDicc = null;
        switch (notification.Type)
        {
            case BackendNotificationType.friendship:
                // The interaction sub-dictionary of the JSON config becomes a BackendInteraction;
                // DealWithFriendship treats a null result as a wrong notification.
                configDicc = MiniJSON.JsonDecode(notification.Config) as IDictionary;
                this.DealWithFriendship(notification, BackendInteraction.NewInstance(configDicc.GetValue<IDictionary>("interaction")));
                break;
            // Team notification types fall through with no action and are not marked as notified
            // here.
            case BackendNotificationType.teamrequest:
                break;
            case BackendNotificationType.teaminvitation:
                break;
            case BackendNotificationType.teamjoin:
                break;
            case BackendNotificationType.message:
                DealWithMessage(notification);
                break;
            case BackendNotificationType.entity_object:
                DealWithEntityObject(notification);
                break;
            case BackendNotificationType.achievement:
                DealWithAchievement(notification);
                break;  
			// Unsupported types are logged and marked as notified with a reason string instead of
			// being shown.
			default:
				Logging.LogError("Notfication type not supported: {0}", notification.Type);
				BackendMethods.NotificationNotified(notification.Id, "not supporterd");
				break;
        }
    }
    /// <summary>
    /// Unlike DealWithMessage, nothing is marked as notified here; that happens only when
    /// onNotifyAction runs.
    /// </summary>
    private void DealWithAchievement(BackendNotification notification)
    {
        IDictionary configDicc = MiniJSON.JsonDecode(notification.Config) as IDictionary;
        string conseText = configDicc["consecutionText"] as string;
        string texture = configDicc["texture"] as string;
        TaskAction onNotifyAction = new TaskAction
        (
            (Dictionary<string, object> parameters) =>
            {
                BackendNotification currentNotification = (BackendNotification)parameters[CONFIRMATION_NOTIFICATION];
                // "item" is added by the AddNotification callback below; if the action ran before
                // that callback, this Dictionary lookup would throw KeyNotFoundException.
                object itemObject = parameters["item"];
                BackendMethods.NotificationNotified(currentNotification.Id, string.Empty);
                SelteZoNotificationsPending.Instance.RemoveItemToRead();
                PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue.TaskMessageBroadcast(itemObject, TaskQueueEventArgs.Empty);
            },
            new Dictionary<string, object>() 
            {
                { CONFIRMATION_NOTIFICATION,  notification }
            }
        );

        NotificationsPopupBehaviour.AddNotification(texture, conseText, onNotifyAction,
        (Notifications item) =>
        {
            // Inserted at the front so the popup lists newest first; the full list is passed again
            // so an open popup redraws.
            this.mNotifications.Insert(0, item);
            onNotifyAction.parameters.Add("item", item);
            if (NotificationsPopupBehaviour.Instance != null)
            {
                NotificationsPopupBehaviour.Instance.ShowNotifications(this.mNotifications);
            }
        }
        );
    }
    /// <summary>
    /// Outcomes: accepted and requested states count as dealt and produce a popup entry with button
    /// actions; removed deletes the friend locally and ends as "no_dealt"; rejected, failed and
    /// other states also end as "no_dealt"; a null interaction ends as "wrong".
    /// </summary>
    private void DealWithFriendship(BackendNotification notification, BackendInteraction interaction)
    {
        bool hasInteraction = true;
        bool dealt = false;
        Action acceptAction = null;
        Action declineAction = null;
        TaskAction onNotifyAction = null;

        AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
        GameInfoBehaviour gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;

        hasInteraction = null != interaction;

        // INTERACTION.
        if (hasInteraction)
        {
            // A state string that is not a BackendInteractionState name falls back to failed,
            // which reaches the default branch and counts as not dealt.
            BackendInteractionState interactionState = SecureEnum.Parse<BackendInteractionState>(interaction["state"].ToString(),
                                                                                       BackendInteractionState.failed);
            // int.MinValue is the fallback when user1Id is not numeric.
            int removedUserId = SecurestringConverter.toInt(interaction["user1Id"].ToString(), int.MinValue);

            string texture = null;
            string message = null;
            string acceptButton = null;
            string declineButton = null;

            Action<MessagePopupActions> gotoPopup = null;

            // User Id to display.
            int userId = SecurestringConverter.toInt(interaction["user1Id"].ToString(), int.MinValue);
            string userName = interaction["user1Name"].ToString();

            switch (interactionState)
            {
                // FRIENDSHIP OK
                case BackendInteractionState.accepted:
                    dealt = true;
                    userId = SecurestringConverter.toInt(interaction["user2Id"].ToString(), int.MinValue);
                    userName = interaction["user2Name"].ToString();
                    texture = "success";
                    if (interaction.Type == BackendInteractionType.recommendation_email ||
                        interaction.Type == BackendInteractionType.recommendation_fb)
                    {
                        message = CyteTec.Localization.Localization.Localize("recommendation_union_succesful", userName);
                    }
                    else
                    {
                        message = CyteTec.Localization.Localization.Localize("friend_request_accepted", userName);
                    }

                    acceptButton = "button_accept";
                    // Runs when the accept button is pressed: syncs the friends stat, raises the
                    // limited_friends amount by one (3 becomes 4) and reports one "got"
                    // consecution to the backend, ignoring the response.
                    acceptAction = () =>
                    {
                        GameStats.Instance.Set("friends", PerpetuousObjectBehaviour.Instance.Account.CurrentFriendsCount);
                        int objectId = gameInfo.GameObjects.GetId("limited_friends");
                        //Aument the rest friends.
                        account.SetUserObjectAmount(objectId, account.GetUserObjectAmount(objectId, -1) + 1);
                        BackendMethods3.NotifyObjectConsecution3(objectId, ConsecutionMotiveV3.got,
                                                                account.UserId, AlbeRixConfig.GameName, 1, (bool result2, BackendResponse response) =>
                        {
                        }
                        );
                    };

                    break;
                // FRIENDSHIP IS NOT OK
                case BackendInteractionState.removed:
                    dealt = false;
                    account.RemoveFriend(removedUserId);
                    break;
                // OTHER >> ACCEPT. NOTIF.
                case BackendInteractionState.requested:
                    dealt = true;
                    texture = "success";
                    message = CyteTec.Localization.Localization.Localize("accept_friend_request", interaction.User1Name);
                    userId = SecurestringConverter.toInt(interaction["user1Id"].ToString(), int.MinValue);
                    userName = interaction["user1Name"].ToString();
                    acceptButton = "button_accept";
                    declineButton = "button_decline";

                    acceptAction = () =>
                    {
                        FriendshipoUpdateState updateState = FriendshipoUpdateState.accepted;
                        int friendsLimitId = gameInfo.GameObjects.GetId("limited_friends");

                        // AddFriend is asynchronous: the stat sync and limited_friends increment
                        // run only in its callback, while the InteractionUpdate below is sent at
                        // once without waiting for it.
                        account.AddFriend(interaction.User1Id, gameInfo.GameObjects.GetId("friends"),
                        (bool result) => {
                            GameStats.Instance.Set("friends", PerpetuousObjectBehaviour.Instance.Account.CurrentFriendsCount);

                            //Aument the rest friends.
                            account.SetUserObjectAmount(friendsLimitId, account.GetUserObjectAmount(friendsLimitId, -1) + 1);
                            BackendMethods3.NotifyObjectConsecution3(friendsLimitId, ConsecutionMotiveV3.got,
                                                                    account.UserId, AlbeRixConfig.GameName, 1, (bool result2, BackendResponse response) =>
                                                                    {
                                                                        }
                                                                        );

                            });

                         updateState = FriendshipoUpdateState.accepted;

                            BackendMethods.InteractionUpdate(interaction.Id, updateState.ToString(),
                                AlbeRixConfig.Community);

                    };
                    // Declining only reports the rejected state to the backend; no local friend
                    // data changes.
                    declineAction = () =>
                    {
                        FriendshipoUpdateState updateState = FriendshipoUpdateState.rejected;

                        BackendMethods.InteractionUpdate(interaction.Id, updateState.ToString(),
                            AlbeRixConfig.Community);
                    };
                    break;
                // OTHER
                case BackendInteractionState.rejected:
                default:
                    break;
            }

            // Only the accepted and requested branches set texture, so only they add a popup
            // entry.
            if (null != texture)
            {
                onNotifyAction = new TaskAction
                (
                    (Dictionary<string, object> parameters) =>
                    {
                        BackendNotification currentNotification = (BackendNotification)parameters[CONFIRMATION_NOTIFICATION];
                        object itemObject = parameters["item"];
                        BackendMethods.NotificationNotified(currentNotification.Id, string.Empty);
                        SelteZoNotificationsPending.Instance.RemoveItemToRead();
                        PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue.TaskMessageBroadcast(
                            itemObject,
                            TaskQueueEventArgs.Empty);
                    },
                    new Dictionary<string, object>() 
                    {
                        { CONFIRMATION_NOTIFICATION,  notification }
                    }
                );

                // No actions when already notified.
                if (notification.Notified)
                {
                    acceptAction = null;
                    declineAction = null;
                    onNotifyAction = null;
                }

                // onNotifyAction may be null here when the notification was already notified,
                // hence the null check before adding "item".
                NotificationsPopupBehaviour.AddNotification(message, userId,
                    acceptAction, declineAction, onNotifyAction, (Notifications item) => {
                        this.mNotifications.Insert(0, item);
                        if (onNotifyAction != null) onNotifyAction.parameters.Add("item", item);
                        if (NotificationsPopupBehaviour.Instance != null)
                        {
                            NotificationsPopupBehaviour.Instance.ShowNotifications(this.mNotifications);
                        }
                    });
            }
        }

        // Any interaction that was not dealt with, removed and rejected included, is marked
        // notified with "no_dealt" so it is closed on the backend.
        if (hasInteraction && !dealt)
        {
            Logging.LogWarning("no dealt: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "no_dealt");
        }

        if (!hasInteraction)
        {
            Logging.LogWarning("wrong interaction: {0}", notification.Config);
            BackendMethods.NotificationNotified(notification.Id, "wrong");
        }
    }
    /// <summary>
    /// Marks the notification as notified before anything is shown, so it is closed even when the
    /// message is empty and no popup opens.
    /// </summary>
    private void DealWithMessage (BackendNotification notification)
    {
        BackendMethods.NotificationNotified(notification.Id, string.Empty);

        IDictionary configDicc = MiniJSON.JsonDecode(notification.Config) as IDictionary;
        string messageText = SecureDictionaryAccesor.Get<string>(configDicc, "message");
        if(!string.IsNullOrEmpty(messageText))
        {
            GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
            MessagePopupBehaviour mpb = popup.GetComponent<MessagePopupBehaviour>();

            mpb.ShowTask("success", messageText, null, "accept");
        }
    }
    /// <summary>
    /// Sets the local amount of the object named by progId to the config's total; when progId is
    /// vip_user and the total is 0, it prepares an action that opens VipPopup. Missing progId or
    /// total marks the notification "wrong"; otherwise it is marked with an empty reason.
    /// </summary>
    private void DealWithEntityObject(BackendNotification notification)
    {
        IDictionary configDicc = MiniJSON.JsonDecode(notification.Config) as IDictionary;
        string progId = SecureDictionaryAccesor.Get<string>(configDicc, "progId");
        int? totalObject = SecureDictionaryAccesor.Get<int?>(configDicc, "total");
        string dealt = null;
        Action actionOnPopupClose = null;
        Action action2 = null;
        TaskAction onNotifyAction = null;

        AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
        GameInfoBehaviour gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;

        if (!string.IsNullOrEmpty(progId) && totalObject.HasValue)
        {
            account.SetUserObjectAmount(gameInfo.GameObjects.GetId(progId), totalObject.Value);

            switch (progId)
            {
                case "vip_user":
                    // Dialog of being not vip VIP anymore.
                    if(0 == totalObject && totalObject.HasValue)
                    {
                        actionOnPopupClose = () => {PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("VipPopup"); };
                    }
                    break;
            }
        }
        else
        {
            dealt = "wrong";
            Logging.LogError("Wrong entity object: {0}", MiniJSON.JsonEncode(configDicc));
        }
        onNotifyAction = new TaskAction
                (
                    (Dictionary<string, object> parameters) =>
                    {
                        BackendNotification currentNotification = (BackendNotification)parameters[CONFIRMATION_NOTIFICATION];
                        BackendMethods.NotificationNotified(currentNotification.Id, string.Empty);
                        SelteZoNotificationsPending.Instance.RemoveItemToRead();
                    },
                    new Dictionary<string, object>() 
                    {
                        { CONFIRMATION_NOTIFICATION,  notification }
                    }
                );
        BackendMethods.NotificationNotified(notification.Id, dealt == null ? string.Empty : dealt);
    }
    #region ActionReceiver
    /// <summary>
    /// The "as string" cast gives null for a non-string value, so only a present string address is
    /// opened.
    /// </summary>
    private void ActionGoToWeb(Dictionary<string, object> parameters)
    {
        string url = parameters.ContainsKey(ACTION_WEB_URL) ? parameters[ACTION_WEB_URL] as string : null;
        if (url != null)
        {
            CyteTec.Application.Application.OpenURL(url, true);
        }
    }
    private void ActionGetReward(Dictionary<string, object> parameters)
    {
        if (parameters.ContainsKey(ACTION_REWARD_ID))
        {
            // The direct cast throws InvalidCastException if the stored value is not a boxed int.
            int rewardId = (int)parameters[ACTION_REWARD_ID];
        }
    }
    #endregion ActionReceiver
}
