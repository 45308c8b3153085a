/*
 * Defines the notification kinds and parses one notification from a backend dictionary.
 * NewInstance checks id, then type, and then reads config, stopping at the first failure and
 * returning null; only a full success builds the object.
 */
using System;

using System.Collections;

/// <summary>
/// This is an enumeration of notification types.
/// </summary>
public enum BackendNotificationType
{
	/// <summary>
	/// Explicit values start at 1. Later members continue the count, so friendship is 3 and
	/// achievement is 9.
	/// </summary>
	redirect = 1,
    openMessage = 2,
    friendship, teamrequest, teaminvitation, teamjoin, message, entity_object, achievement
}

public class BackendNotification 
{
	
	private const string KEY_ID = "id";
	private const string KEY_TYPE = "type";
	private const string KEY_CONFG = "config";

	public long Id { get; private set;}
	public BackendNotificationType Type { get; private set;}
	public string Config { get; private set;}
	public bool Notified { get; private set;}
	
	/// <summary>
	/// Only NewInstance creates instances; the -1 id here is always overwritten by a parsed one.
	/// </summary>
	private BackendNotification()
	{
		
		this.Id = -1;
	}

    public static BackendNotification NewInstance(IDictionary parameters)
    {
		
		long id = Int64.MinValue;
		BackendNotificationType type = BackendNotificationType.redirect; 
		string config = null; 
		
		bool ok = true;
		
		if (ok)
		{
			// The raw value is turned into text and then parsed, so a numeric id and a string id
			// are both accepted. A missing id becomes "", which fails to parse.
			ok = Int64.TryParse(SecureDictionaryAccesor.GetRaw(parameters, KEY_ID, string.Empty).ToString(), out id);
		}
		
		if (ok)
		{
			ok = SecureEnum.TryParse<BackendNotificationType>(SecureDictionaryAccesor.Get<string>(parameters, KEY_TYPE, string.Empty).ToString(), out type);
		}
		
		if (ok)
		{
			// A missing config becomes an empty string, not null.
			config = SecureDictionaryAccesor.GetRaw(parameters, KEY_CONFG, string.Empty).ToString();
		}
		
		BackendNotification notification = null;
		
		if (ok)
		{
			notification = new BackendNotification();
			notification.Id = id;
			notification.Type = type;
			notification.Config = config;
			// Read with a literal key that has no constant, and taken as false when it is absent.
			notification.Notified = SecureDictionaryAccesor.GetValue<bool>(parameters, "notified", false);
		}
		
		return notification;
    }
}
