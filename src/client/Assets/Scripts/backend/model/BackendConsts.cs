/*
 * Holds the request parameter names and action names used to talk to the backend, plus a helper
 * that turns any sequence into one delimited string. The constants are plain strings, so callers
 * pair a PARAMETER_ name with a value and an ACTION_ name with PARAMETER_ACTION when they build a
 * request.
 */
using System.Collections;
using System.Text;

/// <summary>
/// This class has all required constants values to work with backend
/// </summary>
public class BackendConsts
{

	/// <summary>
	/// Default separator for Join, so lists sent as a single parameter value come out
	/// comma-separated.
	/// </summary>
	public const string JOINER_PARAMETERS = ",";
	
	// Paramenters for all requests
	public const string PARAMETER_ACTION = "action";
	
	public const string PARAMETER_USER_ID = "userId";
	public const string PARAMETER_OBJECTID = "objectId";
	public const string PARAMETER_PROGID = "progId";
	public const string PARAMETER_COMMUNITY = "community";
	
	public const string PARAMETER_ENTITYID = "entityId";
	public const string PARAMETER_VERSION = "version";
	
	public const string PARAMETER_RANKTO = "rankTo";
	public const string PARAMETER_RANKABLE = "rankable";
	
	public const string PARAMETER_FORCE = "force";
	
	public const string PARAMETER_RETRIEVE_INFO = "retrieveInfo";
	
	public const string PARAMETER_GAME_NAME = "gameName";
	
	public const string PARAMETER_PROPERTIES = "properties";
	public const string PARAMETER_INTEGERS = "integers";
	public const string PARAMETER_FLOATS = "floats";
	
	public const string PARAMETER_GIVE_IT = "giveIt";
	public const string PARAMETER_OBJECT_IDS = "objectIds";
	
	public const string PARAMETER_MOTIVE = "motive";
	
	public const string PARAMETER_DEVICEID = "deviceId";	
	public const string PARAMETER_DEVICE = "device";
	public const string PARAMETER_DEVICE_MODEL = "deviceModel";
	public const string PARAMETER_CONTEXT = "context";
	
	public const string PARAMETER_DATE = "date";
	
	// Actions
	public const string ACTION_NOTIFY_OBJECT_ACTION = "NotifyObjectAction";
	public const string ACTION_GET_ENTITY_OBJECTS = "GetEntityObjects";
	public const string ACTION_GET_GAME_OBJECTS = "GetGameObjects";
	public const string ACTION_GET_OBJECTS = "GetObjects";
	public const string ACTION_UPDATE_OWNERSHIP = "UpdateOwnership";
	
	public const string ACTION_SET_USER_INFO = "SetUserInfo";
	
	public const string ACTION_NOTIFY_EVENT = "NotifyEvent";
	/// <summary>
	/// Walks the sequence once and puts the joiner only between elements, never at either end. For
	/// example, [1, null, 3] gives "1,,3" because a null element adds nothing but still gets its
	/// separators. An empty sequence gives "". A null list throws when GetEnumerator is called on
	/// it.
	/// </summary>
	public static string Join(IEnumerable list, string joiner = JOINER_PARAMETERS)
	{
		StringBuilder result = new StringBuilder();
		IEnumerator enumerator = list.GetEnumerator();
		
		if (enumerator.MoveNext())
		{
			while(true)
			{
			    object element = enumerator.Current;
			    result.Append(element!=null? element.ToString() : string.Empty);
				
			    // Reading ahead before the separator is appended is what keeps the last element
			    // from getting a trailing joiner.
			    if(!enumerator.MoveNext())
			    {
					break;
			    }

			    result.Append(joiner);
			}
		}

		return result.ToString();
	}

}
