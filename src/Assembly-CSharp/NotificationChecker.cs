/*
 * Polls the backend for the logged-in user's notifications and hands each one to a
 * NotificationDealer. A check runs right away when the account reaches the Loaded state, and again
 * whenever the task loop runs the action from GetAction. A flag keeps one request in flight at a
 * time, and sinceId carries the last notification id into the next request.
 */
using System;
using System.Collections.Generic;

public class NotificationChecker : UTaskActionLoop
{
    /// <summary>
    /// True while a request is outstanding; set before the call and cleared in its callback.
    /// </summary>
    private bool gettingNotifications;
    /// <summary>
    /// Id of the last notification received, sent as a filter on the next request; reset to 0 on
    /// login.
    /// </summary>
    private long sinceId;

    public NotificationDealer NotificationDealer { get { return notificationDealer; } }

    private NotificationDealer notificationDealer;

    protected override void Init()
    {
        notificationDealer = new NotificationDealer();
    }

    protected override void InitOnStart()
    {
        PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated += OnAccountStateUpdated;
    }

    void OnDestroy()
    {
        PerpetuousObjectBehaviour.Instance.Account.onAccountStateUpdated -= OnAccountStateUpdated;
    }

    protected override CyteTec.Concurrent.TaskAction GetAction()
    {
        return new CyteTec.Concurrent.TaskAction(new Action<Dictionary<string, object>>(CheckForNotifications), null);
    }

    private void OnAccountStateUpdated(AccountBehaviour account
                , AccountBehaviour.AccountState stateBefore)
    {
        // Only reaching Loaded counts as a login; other state changes are ignored.
        if(AccountBehaviour.AccountState.Loaded == account.State)
        { onLogIn(); }
    }

    public void onLogIn()
    {
        gettingNotifications = false;
        sinceId = 0;

        CheckForNotifications();
    }

    private void CheckForNotifications()
    {
        const bool force = true;
        const int Start_page = 1;
        const int Page_size = 10;

        int userId = PerpetuousObjectBehaviour.Instance.Account.UserId;
        bool isAccountLoaded = PerpetuousObjectBehaviour.Instance.IsPostLoaded;

        // Skips the check when the user id is -1, a request is pending or the account data is not
        // loaded yet.
        if (userId != -1 && !gettingNotifications && isAccountLoaded)
        {
            gettingNotifications = true;

            BackendMethods3.GetNotifications(userId, AlbeRixConfig.Community    //query
                                                    , sinceId                   //filters
                                                    , force            //query
                                                    , Start_page                //paginate
                                                    , Page_size       //paginate
                                                    , false                     //callDetails
                                                    , delegate(bool ok, BackendResponse response, List<BackendNotification> notifications)
                {
                    foreach (BackendNotification notification in notifications)
                    {
                        // sinceId ends as the id of the last notification in the returned order.
                        sinceId = notification.Id;
                        notificationDealer.DealWithNotification(notification);
                    }

                    gettingNotifications = false;
                }
            );
        }
    }

    private void CheckForNotifications(Dictionary<string, object> parameters)
    {
        CheckForNotifications();

        // Broadcasts an empty message right after starting the check, without waiting for the
        // response.
        taskQueue.taskQueue.TaskMessageBroadcast(this, CyteTec.Concurrent.TaskQueueEventArgs.Empty);
    }
}
