/*
 * Turns a loosely typed dictionary into an immutable Notification. Parse reads and checks the id,
 * type and context entries, then the private constructor pulls an optional action out of the
 * context. Any input it cannot read gives null from Parse, or leaves the action at none.
 */
using System.Collections.Generic;
using System;

public class Notification
{
    private const string PARAMETER_ID = "id";
    private const string PARAMETER_TYPE = "type";
    private const string PARAMETER_CONTEXT = "context";
    private const string PARAMETER_CONTEXT_ACTION = "action";

    public enum NotificationType { message, confirmation, action }

    //Changing an action is something serious so I force enum explixit
    //An action would cause on app an updated and the version is ignored
    //if the version is ignored the action could cause errors
    public enum NotificationAction { none = 0, sendmessage = 1, gotoweb = 2, getreward = 3}

    public int Id { get; private set; }
    public NotificationType Type { get; private set; }
    public NotificationAction Action { get; private set; }
    public Dictionary<string, object> Context { get; private set; }

    private Notification(int id, NotificationType type, Dictionary<string, object> context)
    {
        Id = id;
        Type = type;
        Context = context;
        Action = NotificationAction.none;

        // A missing or non-string action leaves Action at none.
        string notificationAction = context.ContainsKey(PARAMETER_CONTEXT_ACTION) ? context[PARAMETER_CONTEXT_ACTION] as string : null;
        if (null != notificationAction)
        {
            try
            {
                // Enum.Parse is case-sensitive and also takes numeric strings, so "2" gives
                // gotoweb. An unknown name throws, and the empty catch keeps none.
                Action = (NotificationAction)Enum.Parse(typeof(NotificationAction), notificationAction);
            }
            catch 
            {
            }
        }
    }

    //Get Notification from dictionary
    public static Notification Parse(Dictionary<string, object> parameters)
    {
        Notification notification = null;

        // Only a boxed int counts, so a boxed long or the string "5" gives null and Parse returns
        // null.
        int? id = parameters.ContainsKey(PARAMETER_ID) && parameters[PARAMETER_ID] is int ? (int)parameters[PARAMETER_ID] : (int?)null;
        string notificationType = parameters.ContainsKey(PARAMETER_TYPE) ? parameters[PARAMETER_TYPE] as string : null;
        // A missing context becomes an empty dictionary. A context of another type becomes null,
        // so the constructor's ContainsKey throws, the catch below swallows it, and Parse returns
        // null.
        Dictionary<string, object> context = parameters.ContainsKey(PARAMETER_CONTEXT) ? parameters[PARAMETER_CONTEXT] as Dictionary<string, object> : new Dictionary<string, object>();

        if (id != null && notificationType != null)
        {
            try
            {
                // Type names are case-sensitive: "Message" throws and yields null.
                NotificationType type = (NotificationType)Enum.Parse(typeof(NotificationType), notificationType);
                notification = new Notification(id.Value, type, context);
            }
            catch
            {
            }
        }

        return notification;
    }
}
