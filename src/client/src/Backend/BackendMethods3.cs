/*
 * Version-3 counterparts of the backend calls: each method builds a parameter dictionary with an
 * action key and a version key set to VERSION or VERSION_3_1, sends it through
 * Backend.instance.InvokeBackend, and routes the response through the private OnDone, which
 * forwards to BackendMethods.OnDone so the shared onBackendError event covers these calls too.
 * Objects are addressed either by numeric objectId or by progId with community, and games by
 * entityGameId or entityGameKey, which is why GetRanking and GetRankingPosition come in many
 * overloads. Several calls parse the response before calling back, into entity objects,
 * notifications, game objects or local info. Data from helper types such as
 * BackendObjectDefinition and BackendExtraData is merged or comma-joined into the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.valravo.CyteTec.Payment;

/// <summary>
/// All members are static; the only state is the two version constants.
/// </summary>
public class BackendMethods3 {

	/// <summary>
	/// Sent as the version key by most calls here.
	/// </summary>
	public const string VERSION = "3.0"; // Requerida por algunas acciones, siempre que se añadan nueva versiones habria que actualizarla
    /// <summary>
    /// Sent instead of VERSION by GetAllGames, GetObjects, the ranked GetUserInfo forms,
    /// UpdateOwnership, SetUserInfo, EntityKeyAvailable, the Data calls and NotifyEvent.
    /// </summary>
    public const string VERSION_3_1 = "3.1"; // Requerida por algunas acciones, siempre que se añadan nueva versiones habria que actualizarla

    // BuySku Generico
    public static void BuySku(string gameName, PaymentWaySkuItem skuItem, string payway,
		string payGWGameId, string payGWArticleId, string payGWLogin, string payGWPass, string payGWCategory,
		Action<bool, BackendResponse> onDone = null)
    {
        // This overload passes the payment gateway settings (game id, article id, login, password,
        // category) as separate keys next to the item fields. The price is turned to text and any
        // comma becomes a point, so a culture that writes 4,99 still sends 4.99.
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "BuySku" },
            { "gameName", gameName },
            { "itemId", skuItem.ItemId.ToString() },
            { "articleId", skuItem.ArticleId.ToString() },
            { "sku", "sku_vip" }, // Extra Data from Server response
            { "userId", skuItem.UserId.ToString() },
            { "amount",  skuItem.Amount.ToString() },
            { "price",  skuItem.Price.ToString().Replace(',', '.') },
            { "currency", skuItem.Currency.ToString() },
            { "version", VERSION },
			{ "payway", payway },
			{ "payGWGameId", payGWGameId },
			{ "payGWArticleId", payGWArticleId },
			{ "payGWLogin", payGWLogin },
			{ "payGWPass", payGWPass },
			{ "payGWCategory", payGWCategory }
        };

        // OnDone runs only when onDone is set, so a failed purchase with no callback raises no
        // error event.
        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            if (onDone != null) OnDone(result, onDone);
        });

    } // end BuySku

    // BuySku Generico
    public static void BuySku(string gameName, PaymentWaySkuItem skuItem, string payway,
		string transactionid,
		Action<bool, BackendResponse> onDone = null)
    {
        // Same item fields and comma-to-point price conversion as above, but the payment is given
        // by transactionId instead of gateway credentials.
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "BuySku" },
            { "gameName", gameName },
            { "itemId", skuItem.ItemId.ToString() },
            { "articleId", skuItem.ArticleId.ToString() },
            { "sku", "sku_vip" }, // Extra Data from Server response
            { "userId", skuItem.UserId.ToString() },
            { "amount",  skuItem.Amount.ToString() },
            { "price",  skuItem.Price.ToString().Replace(',', '.') },
            { "currency", skuItem.Currency.ToString() },
			{ "payway", payway },
            { "version", VERSION },
			{ "transactionId", transactionid }
        };

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            if (onDone != null) OnDone(result, onDone);
        });

    } // end BuySku


    /// <summary>
    /// Sends no item data, only game, user, client id and secret and a fixed payway string; debug
    /// goes out as True or False.
    /// </summary>
    public static void BuySkuWolopay(string gameName, string clientId, string clientSecret,
		int userId, bool debug = false,
		Action<bool, BackendResponse> onDone = null)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "BuySku" },
            { "gameName", gameName },
            { "payway", "wolopay"},
            { "wo_clientId", clientId},
            { "wo_clientIdSecret", clientSecret},
            { "userId", userId.ToString()},
            { "debug", debug.ToString()},
            { "version", VERSION }
        };

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            if (onDone != null) OnDone(result, onDone);
        });

    } // end BuySkuWolopay


    /// <summary>
    /// Pide al backend la relacion de juegos y su listKey 
    /// </summary>
	public static void GetAllGames (string listKey,
		Action <bool, BackendResponse> onDone = null)
	{
		// Asks by listKey and sends VERSION_3_1; OnDone is called even when onDone is null, so
		// failures still raise the error event.
		Dictionary <string, string> dictionary = new Dictionary<string, string> ()
		{
			{ "action", "GetAllGames" },
			{ "listKey", listKey },
			{ "version", VERSION_3_1 }
		};
		
		Backend.instance.InvokeBackend(dictionary, (result) =>
		{
			OnDone (result, onDone);
		});
	} // end GetAllGames

	// GetEntityObjects
	public static void GetEntityObjects(int entityId,
		Action <bool, BackendResponse, List <BackendEntityObject>> onDone = null)
	{
		// Defaults the version to VERSION.
		GetEntityObjects (entityId, VERSION, onDone);
	}
	/// <summary>
	/// Obtiene los Ids de los objetos de Entidad que se solicitan
	/// </summary>
	public static void GetEntityObjects(int entityId, string version,
		Action <bool, BackendResponse, List <BackendEntityObject>> onDone = null)
    {
        // The objects list is parsed before calling back; when onDone is null the response still
        // passes through OnDone but no parsing is done.
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "GetEntityObjects" },
			{ "entityId", entityId.ToString() },
			{ "version", version }
        };

        Backend.instance.InvokeBackend(parameters, (result) =>
            {
                OnDone(result, (ok, response) =>
                {
                    if (onDone != null)
                    {
                        // On failure, or when objects is not an IList<object> and the as cast
                        // gives null, ParseToEntityObjects returns an empty list, so the callback
                        // always gets a non-null list.
                        IEnumerable <object> entityList = ok? response.Response ["objects"] as IList <object> : null;
                        List <BackendEntityObject> entityObjects = ParseToEntityObjects(entityList);
                        onDone(ok, response, entityObjects);
                    }
                });
            });
    } // end GetEntityObjects

    // Notifications
	public static void GetNotifications(int userId, string community, long since, bool force,
		Action <bool, BackendResponse, List <BackendNotification>> onDone)
	{
		// Forwards with no paging range and pages false.
		GetNotifications (userId, community, since, force, null, null, false, onDone);
	}

	public static void GetNotifications (int userId, string community,
		long since, bool force,
		int? from, int? to, bool pages,
		Action <bool, BackendResponse, List <BackendNotification>> onDone)
    {
        // pages and force go out as True or False; from and to are optional and added below.
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "NotificationsGet" },
            { "version", VERSION},
            { "userId", userId.ToString() },
            { "community", community },
			{ "since", since.ToString() },
			{ "pages", pages.ToString() },
			{ "force", force.ToString() }
        };

		// The range keys are added only when given, so a null from or to leaves the key out
		// instead of sending an empty value.
		if(from != null) parameters["from"] = from.Value.ToString();
		if(to != null) parameters["to"] = to.Value.ToString();

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            OnDone(result, (ok, response) =>
            {
                // Starts empty, so on failure the callback still gets an empty list.
                List<BackendNotification> notifications = new List<BackendNotification>();

                if (ok)
                {
					// On success the notifications entry must be an IList; an element that is not
					// a dictionary reaches NewInstance as null.
					IList list = (IList)response.Response["notifications"];
					var enumerator = list.GetEnumerator(); 
					while (enumerator.MoveNext())
					{
						IDictionary dict = enumerator.Current as IDictionary;
						BackendNotification notification = BackendNotification.NewInstance(dict);
						// Rejected entries are logged with their JSON and skipped, so the list can
						// be shorter than the response.
						if(notification != null)
						{
							notifications.Add(notification);
						}
						else
						{
							Logging.LogWarning("Illegal notification: {0}", MiniJSON.JsonEncode(enumerator.Current));
						}
					}
                }

                // The callback is optional here; parsing still runs when it is null.
                if (onDone != null) onDone(ok, response, notifications);
            });

        });

    } // end GetNotifications

    /// <summary>
    /// Turns raw response entries into BackendEntityObject instances and returns an empty list for
    /// null input.
    /// </summary>
    public static List <BackendEntityObject> ParseToEntityObjects(IEnumerable <object> enumerable = null)
    {
        List<BackendEntityObject> result = new List<BackendEntityObject>();
        if (enumerable != null)
        {
            foreach (object item in enumerable)
            {
                // Each entry is cast with as IDictionary; entries that NewInstance rejects with
                // null are logged and left out.
                BackendEntityObject obj = BackendEntityObject.NewInstance(item as IDictionary);
                if (obj != null)
                {
                    result.Add(obj);
                }
                else
                {
                    Logging.LogWarning("Illegal entity-object: {0}", MiniJSON.JsonEncode(item));
                }
            }
        }

        return result;
    } // end ParseToEntityObjects

    // TeamCreate
    public static void TeamCreate(int userId, string teamName, string gameName, string community, List<string> properties = null,
		Action <bool, BackendResponse> onDone = null)
    {
        // Joins properties by hand: [color, blue, crest] becomes color,blue,crest with no trailing
        // comma, and a null or empty list sends an empty string.
        string stringProperties = string.Empty;
        if(properties != null && properties.Count > 0)
        {
            // tambien lo hemos pasado por MiniJson.Json.Serialize pero nos escaba comillas raras por eso se hace a mano
            for(int i=0; i < properties.Count - 1; i++)
            {
                stringProperties += properties[i] + ",";
            }
            // The last element is appended on its own so no comma follows it; the Count check
            // above keeps the index valid.
            stringProperties += properties[properties.Count - 1];
        }

        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "TeamCreate" },
            { "userId", userId.ToString() },
            { "teamName", teamName },
            { "gameName", gameName },
            { "community", community },
            { "properties", stringProperties },
            { "version", VERSION }
        };

        Backend.instance.InvokeBackend(parameters, (result) =>
            {
                OnDone(result, onDone);
            });
    } // end TeamCreate

    

    /// <summary>
    /// The base keys are built first, then the object definition's Data, and the ranking's Data
    /// when given, are merged into the same dictionary with DictionaryUtil.AddAll, so the object is
    /// identified by whatever keys its definition carries.
    /// </summary>
    public static void NotifyObjectAction(BackendObjectDefinition objectDefinition, ConsecutionMotiveV3 motive, int entityId, string entityGameKey, string gameName,
        int amount, ObjectAction3 objectAction, BackendRankingDefinition ranking = null,
		Action <bool, BackendResponse> onDone = null)
    {
        Dictionary <string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "NotifyObjectAction" },
            { "motive", motive.ToString() },
            { "entityGameKey", entityGameKey },
			{ "entityId", entityId.ToString() },
            { "gameName", gameName },
            { "amount", amount.ToString() },
			{ "objectAction", objectAction.ToString() },
            { "version", VERSION}

        };

        DictionaryUtil.AddAll(objectDefinition.Data, parameters);

        // ranking is optional; without it no ranking keys are merged.
        if(ranking != null)
        {
            DictionaryUtil.AddAll(ranking.Data, parameters);
        }

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            OnDone(result, onDone);
        });

    } // end NotifyObjectAction

    // NotifyObjectAction
    public static void NotifyObjectAction(BackendObjectDefinition objectDefinition, ConsecutionMotiveV3 motive, int entityId, string gameName,
        int amount, ObjectAction3 objectAction,
        Action<bool, BackendResponse> onDone = null)
    {
		// Passes gameName as both entityGameKey and gameName, and no ranking.
		NotifyObjectAction (objectDefinition, motive, entityId, gameName, gameName, amount, objectAction, null, onDone);
    } // end NotifyObjectAction


    /// <summary>
    /// credits defaults to -1, which means the key is not sent; any other value, 0 included, is
    /// added.
    /// </summary>
    public static void NotifyObjectConsecution3(int objectId, ConsecutionMotiveV3 motive, int entityId, string gameName,
        int amount,
		Action <bool, BackendResponse> onDone = null, int credits = -1)
    {
        Dictionary <string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "NotifyObjectConsecution" },
            { "objectId", objectId.ToString() },
            { "motive", motive.ToString() },
            { "entityId", entityId.ToString() },
            { "gameName", gameName },
            { "amount", amount.ToString() },
            { "version", VERSION}

        };

        // Worked example: credits -1 leaves the key out, 0 sends 0, and 25 sends 25.
        if(credits != -1) parameters.Add("credits", credits.ToString());

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            OnDone(result, onDone);
        });

    }

	/// <summary>
	/// The userId is sent as entityId, the amount is fixed at 1 and the motive is
	/// ConsecutionMotiveV3.got.
	/// </summary>
	public static void AccomplishAchievement3(int userId, int objectId, string concreteGameName, Action <bool, BackendResponse> onDone = null)
	{
		Backend.instance.InvokeBackend(new Dictionary <string, string>()
		{
			{ "action", "NotifyObjectConsecution" },
			{ "entityId", userId.ToString()},
			{ "objectId", objectId.ToString() },
			{ "amount", "1" },
			{ "gameName", concreteGameName },
			{ "motive", ConsecutionMotiveV3.got.ToString() },
			{ "version", VERSION }
        }, (r) => OnDone( r, onDone)); 
	} // end AccomplishAchievement3


    // lanzar evento
    public static void NotifyObjectConsecution3(int objectId, ConsecutionMotiveV3 motive, int entityId, string gameName, string entityGameKey,
        int amount, Action<bool, BackendResponse> onDone = null)
    {
        // This overload adds entityGameKey and sends no credits.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "NotifyObjectConsecution" },
            { "objectId", objectId.ToString() },
            { "motive", motive.ToString() },
            { "entityId", entityId.ToString() },
            { "entityGameKey", entityGameKey },
            { "gameName", gameName },
            { "amount", amount.ToString() },                                                                                    
            { "version", VERSION}
        }, (e) => OnDone( e, onDone)); 

    } // end NotifyObjectConsecution3

    // lanzar evento por progId
    public static void NotifyObjectConsecution3(string progId, string community, ConsecutionMotiveV3 motive, int entityId, string gameName, string entityGameKey,
        int amount, string creditsString, Action<bool, BackendResponse> onDone = null)
    {
        // Identifies the object by progId plus community instead of objectId, and sends credits as
        // a string the caller has already formatted.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "NotifyObjectConsecution" },
            { "progId", progId},
            { "community", community},
            { "motive", motive.ToString() },
            { "entityId", entityId.ToString() },
            { "entityGameKey", entityGameKey },
            { "gameName", gameName },
            { "amount", amount.ToString() },                                                                                    
            { "credits", creditsString },
            { "version", VERSION}
        }, (e) => OnDone( e, onDone)); 

    } // end NotifyObjectConsecution3

    // lanzar evento. incluye rankable y rankTo
    public static void NotifyObjectConsecution3(int objectId, ConsecutionMotiveV3 motive, int entityId, string gameName, string entityGameKey,
        int amount, int rankeable, string rankTo, Action<bool, BackendResponse> onDone = null)
    {
        // Adds ranking hints: rankeable is sent under the key rankable and rankTo as given.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "NotifyObjectConsecution" },
            { "objectId", objectId.ToString() },
            { "motive", motive.ToString() },
            { "entityId", entityId.ToString() },
            { "entityGameKey", entityGameKey },
            { "gameName", gameName },
            { "amount", amount.ToString() },    
            { "rankable", rankeable.ToString() },
            { "rankTo", rankTo },
            { "version", VERSION}
        }, (e) => OnDone( e, onDone)); 

    } // end NotifyObjectConsecution3
	
	/// <summary>
	/// progId form of the ranking variant; it sends no entityGameKey.
	/// </summary>
	public static void NotifyObjectConsecution3(string progId, string community, ConsecutionMotiveV3 motive, int entityId, string gameName, int amount, int rankeable, string rankTo, Action<bool, BackendResponse> onDone = null)
    {
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "NotifyObjectConsecution" },
            { "progId", progId},
            { "community", community},
            { "motive", motive.ToString() },
            { "entityId", entityId.ToString() },
            { "gameName", gameName },
            { "amount", amount.ToString() },    
            { "rankable", rankeable.ToString() },
            { "rankTo", rankTo },
            { "version", VERSION}
        }, (e) => OnDone( e, onDone)); 

    } // end NotifyObjectConsecution3

    /// <summary>
    /// Use reports take a ConsecutionMotiveNegativeV3 motive rather than ConsecutionMotiveV3.
    /// </summary>
    public static void NotifyObjectUse3(int objectId, ConsecutionMotiveNegativeV3 motive, int entityId, string gameName, string entityGameKey,
		int amount,
		Action <bool, BackendResponse> onDone = null)
    {
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
			{ "action", "NotifyObjectUse" },
			{ "objectId", objectId.ToString() },
            { "motive", motive.ToString() },
			{ "entityId", entityId.ToString() },
            { "entityGameKey", entityGameKey },
			{ "gameName", gameName },
			{ "amount", amount.ToString() },						
			{ "version", VERSION}
        }, (e) => OnDone( e, onDone)); 

    } // end NotifyObjectUse3

    /// <summary>
    /// Batch report; objectIds, amounts and credits become comma-joined parallel lists that must
    /// line up by position.
    /// </summary>
    public static void NotifyObjectsConsecution3(int entityId, ConsecutionMotiveV3 motive, string gameName, 
		List <int> objectIds, List <int> amounts, List<int> credits,
		Action <bool, BackendResponse> onDone = null)
    {
		// A null amounts list becomes one 1 per object id, so ids [3, 8] give amounts [1, 1];
		// objectIds must not be null.
		if(amounts == null)
		{
			amounts = new List<int>(objectIds.Count);
			foreach(var objectId in objectIds)
			{
				amounts.Add(1);
			}
		}

        CyteTec.Text.ReusableStringTokenizer stringTokenizer = new CyteTec.Text.ReusableStringTokenizer(null, ",");
        string stringObjectIds = stringTokenizer.toString(objectIds);
		string stringAmounts = stringTokenizer.toString(amounts);
		// Unlike amounts, credits gets no default and is handed to the tokenizer as given.
		string stringCredits = stringTokenizer.toString(credits);

        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "NotifyObjectsConsecution" },
			{ "entityId", entityId.ToString() },
            { "gameName", gameName },
            { "motive", motive.ToString() },
            { "objectIds",  stringObjectIds},
			{ "amounts", stringAmounts },
			{ "credits", stringCredits },
            { "version", VERSION}
        }, (result) => OnDone(result, onDone));

    } // end NotifyObjectsConsecution3

    // GetRanking
    public static void GetRanking(int objectId, int entityGameId, int entityId,
		Action <bool, BackendResponse> onDone = null)
    {

        // The GetRanking overloads differ only in the keys they send: objectId or progId with
        // community, entityGameId or entityGameKey, and optionally ranking, date, order and a
        // from-to range. Each one sends VERSION.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "objectId", objectId.ToString() },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    /// <summary>
    /// Names the game by entityGameKey instead of entityGameId.
    /// </summary>
    public static void GetRanking(int objectId, string entityGameKey, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "objectId", objectId.ToString() },
            { "entityGameKey", entityGameKey},
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking3

    /// <summary>
    /// Adds ranking, date and order; ranking is an int sent as decimal text, and date and order go
    /// out as given.
    /// </summary>
    public static void GetRanking(int objectId, int entityGameId, int entityId, int ranking, string date, string order,
        Action<bool, BackendResponse> onDone = null)
    {

        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "objectId", objectId.ToString() },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    /// <summary>
    /// Paged form: from and to are sent as given, with no check of their order.
    /// </summary>
    public static void GetRanking(int objectId, int entityGameId, int entityId, int ranking, string date, string order, int from, int to,
        Action<bool, BackendResponse> onDone = null)
    {

        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "objectId", objectId.ToString() },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "from", from.ToString() },
            { "to", to.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    /// <summary>
    /// entityGameKey form with ranking, date and order, without a range.
    /// </summary>
    public static void GetRanking(int objectId, string entityGameKey, int entityId, int ranking, string date, string order,
        Action<bool, BackendResponse> onDone = null)
    {

        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "objectId", objectId.ToString() },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    /// <summary>
    /// entityGameKey form with ranking, date, order and a from-to range.
    /// </summary>
    public static void GetRanking(int objectId, string entityGameKey, int entityId, int ranking, string date, string order, int from, int to,
        Action<bool, BackendResponse> onDone = null)
    {

        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "objectId", objectId.ToString() },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "from", from.ToString() },
            { "to", to.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    // get ranking (progId)
    public static void GetRanking(string progId, string community, int entityGameId, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        // progId forms also send community; every call in this class that takes a progId pairs it
        // with one.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    // get ranking (progId)
    public static void GetRanking(string progId, string community, string entityGameKey, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        // progId form naming the game by entityGameKey.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey},
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking3
	
	// get ranking (progId)
    public static void GetRanking(string progId, string community, string entityGameKey, string period, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        // The period string is sent under the ranking key.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey},
            { "ranking", period },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking3

    // get ranking (progId)
    public static void GetRanking(string progId, string community, string entityGameKey, int to, int from, string ranking,
        Action<bool, BackendResponse> onDone = null)
    {

        // Parameter order is to before from, the reverse of the other paged overloads, and no
        // entityId is sent, so callers must pass the range in this order.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey },
            { "to", to.ToString() },
            { "from", from.ToString() },
            { "ranking", ranking},
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking3

    // get ranking (progId)
    public static void GetRanking(string progId, string community, string entityGameKey, int entityId, int from, int to,
        Action<bool, BackendResponse> onDone = null)
    {

        // Paged progId form with entityGameKey but without ranking, date or order.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "from", from.ToString() },
            { "to", to.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking3

    // get ranking (progId)
    public static void GetRanking(string progId, string community, int entityGameId, int entityId, int ranking, string date, string order,
        Action<bool, BackendResponse> onDone = null)
    {

        // progId form with entityGameId plus ranking, date and order.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    // get ranking (progId)
    public static void GetRanking(string progId, string community, int entityGameId, int entityId, int ranking, string date, string order, int from, int to,
        Action<bool, BackendResponse> onDone = null)
    {

        // As above, with a from-to range added.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "from", from.ToString() },
            { "to", to.ToString() },
            { "version", VERSION }
        }, (result) => OnDone (result, onDone));

    } // end GetRanking

    // get ranking (progId)
    public static void GetRanking(string progId, string community, string entityGameKey, int entityId, int ranking, string date, string order,
        Action<bool, BackendResponse> onDone = null)
    {

        // progId and entityGameKey form with ranking, date and order.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRanking

    // get ranking (progId)
    public static void GetRanking(string progId, string community, string entityGameKey, int entityId, int ranking, string date, string order, int from, int to,
        Action<bool, BackendResponse> onDone = null)
    {

        // The widest progId form: entityGameKey, ranking, date, order and a from-to range.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRanking" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "date", date },
            { "order", order },
            { "from", from.ToString() },
            { "to", to.ToString() },
            { "version", VERSION }
        }, (result) => OnDone (result, onDone));

    } // end GetRanking

    // GetRankingPosition
    public static void GetRankingPosition(int objectId, int entityGameId, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        // The GetRankingPosition overloads mirror the short GetRanking ones with the same key
        // choices and only change the action name.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRankingPosition" },
            { "objectId", objectId.ToString() },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRankingPosition

    /// <summary>
    /// Names the game by entityGameKey instead of entityGameId.
    /// </summary>
    public static void GetRankingPosition(int objectId, string entityGameKey, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRankingPosition" },
            { "objectId", objectId.ToString() },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRankingPosition3

    // getrankingposition (progId)
    public static void GetRankingPosition(string progId, string community, int entityGameId, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        // progId form with entityGameId.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRankingPosition" },
            { "progId", progId },
            { "community", community },
            { "entityGameId", entityGameId.ToString() },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRankingPosition

    // getRankingPosition (progId)
    public static void GetRankingPosition(string progId, string community, string entityGameKey, int entityId,
        Action<bool, BackendResponse> onDone = null)
    {

        // progId form with entityGameKey.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRankingPosition" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRankingPosition3

    public static void GetRankingPosition(string progId, string community, string entityGameKey, int entityId, int ranking,
        Action<bool, BackendResponse> onDone = null)
    {

        // The only GetRankingPosition form that also sends a ranking value.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetRankingPosition" },
            { "progId", progId },
            { "community", community },
            { "entityGameKey", entityGameKey },
            { "entityId", entityId.ToString() },
            { "ranking", ranking.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));

    } // end GetRankingPosition3

    // FindTeams
    public static void FindTeams(string teamName, string community,
		Action <bool, BackendResponse> onDone = null)
    {
        // Searches teams by name within a community.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "FindTeams" },
            { "teamName", teamName },
            { "community", community },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));
    } // end FindTeams

    // events
    public static void EventGetCompetitions(CompetitionSituation situation, string entityGameKey, int from, int to,
        Action<bool, BackendResponse> onDone = null)
    {
        // Filtered by entityGameKey and paged by from and to, instead of the community and
        // gameName used in BackendMethods.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "EventGetCompetitions" },
            { "situation", situation.ToString() },
            { "entityGameKey", entityGameKey },
            { "from", from.ToString() },
            { "to", to.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));
    } // end EventGetCompetitions

    public static void GetEntityObjects(int entityId, string objects,
		Action <bool, BackendResponse> onDone = null)
    {
        // Sends an objects filter string and returns the unparsed response, unlike the overloads
        // above that build a BackendEntityObject list.
        Backend.instance.InvokeBackend(new Dictionary<string, string>()
        {
            { "action", "GetEntityObjects" },
            { "objects", objects },
            { "entityId", entityId.ToString() },
            { "version", VERSION }
        }, (result) => OnDone(result, onDone));
    } // end GetEntityObjects


	public static void GetRewards(string gameName, RewardSituation situation, int entityId, ConsecutionMotiveV3 motive,
		string engine, string community, string entityGameKey, Dictionary <string, string> context = null,
		Action <bool, BackendResponse> onDone = null)
    {
		// Forwards with credits 0.
		GetRewards( gameName, situation, entityId, motive, 0, engine, community, entityGameKey, context, onDone);
    } // end GetRewards 

	/// <summary>
	/// Adds the standard keys into the caller's context with Add, so the context must not already
	/// hold any of them, from action through version, and a context already used by one call cannot
	/// be reused.
	/// </summary>
	public static void GetRewards(string gameName, RewardSituation situation, int entityId, ConsecutionMotiveV3 motive, int credits,
		string engine, string community, string entityGameKey, Dictionary <string, string> context = null,
		Action <bool, BackendResponse> onDone = null)
    {
		if(context == null)
		{
			context = new Dictionary<string, string>();
		}
		context.Add("action", "GetRewards");
		context.Add("gameName", gameName);
		context.Add("situation", situation.ToString());
		context.Add("entityId", entityId.ToString());
		context.Add("motive", motive.ToString());
		context.Add("credits", credits.ToString());
		// The ContextVersion setting is cast with as string, so a value that is not a string is
		// sent as null.
		context.Add("context_version", ConfigAsset.Instance.GetValue("ContextVersion") as string);
		context.Add("engine", engine);
		context.Add("community", community);
		context.Add("entityGameKey", entityGameKey);
		context.Add("version", VERSION);
		
		Backend.instance.InvokeBackend(context, (result) =>
		                               {
			OnDone(result, onDone);
		});
    } // end GetRewards 

	public static void GetObjects(string community, IEnumerable <int> ids,
		Action <bool, BackendResponse, BackendGameObjects> onDone = null)
    {
        // onDone is required: a null callback throws ArgumentNullException before any request is
        // made.
        if (onDone == null)
        {
            throw new ArgumentNullException("onDone");
        }

        // ids are joined with commas by BackendConsts.Join into the objectIds key.
        Dictionary <string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "GetObjects" },
			{ "community", community },
            { "objectIds", BackendConsts.Join(ids, ",") },
            { "version", VERSION_3_1}
        };

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            OnDone(result, (ok, response) =>
            {

                // On failure an empty BackendGameObjects is passed, so the callback never receives
                // null.
                BackendGameObjects gameObjects = ok? GetGameObjectsFromResponse(response.Response) : new BackendGameObjects();
                onDone(ok, response, gameObjects);
            });
        });
    } // end GetObjects

    public static void GetGameObjects(string gameName, bool force, bool retrieveInfo,
		Action <bool, BackendResponse, BackendGameObjects> onDone = null)
	{
		// Defaults version to VERSION.
		GetGameObjects (gameName, force, retrieveInfo, VERSION, onDone);
	}

    public static void GetGameObjects(string gameName, bool force, bool retrieveInfo, string version,
        Action<bool, BackendResponse, BackendGameObjects> onDone = null)
    {
        // Same rule as GetObjects: a null callback throws before the request.
        if (onDone == null)
        {
            throw new ArgumentNullException("onDone");
        }

        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "GetGameObjects" },
            { "gameName", gameName },
            { "force", force.ToString() },
            { "retrieveInfo", retrieveInfo.ToString() },
            { "version", version }
        };

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            OnDone(result, (ok, response) =>
            {
                // An empty BackendGameObjects stands in for the result when the call fails.
                BackendGameObjects gameObjects = ok? GetGameObjectsFromResponse(response.Response) : new BackendGameObjects();
                onDone(ok, response, gameObjects);
            });
        });
    } // end GetGameObjects

    /// <summary>
    /// Fills a BackendGameObjects from a successful response: first the ids list, then one
    /// BackendGameObjectInfo per entry in objects.
    /// </summary>
    private static BackendGameObjects GetGameObjectsFromResponse(IDictionary<string, object> message)
    {
        BackendGameObjects gameObjects = new BackendGameObjects();

        List<int> ids = new List<int>();
        // ids must be a List<object>; each element is unboxed with (int), which works only for a
        // boxed Int32 and throws InvalidCastException for any other numeric type.
        var jsonIds = (List<object>)message["ids"];
        for (int i = 0; i < jsonIds.Count; i++)
        {
            ids.Add((int)jsonIds[i]);
        }
        gameObjects.AddIds(ids);

        // Each objects entry is cast with as IDictionary and passed to the BackendGameObjectInfo
        // constructor.
        foreach (var o in message["objects"] as IEnumerable<object>)
        {
            IDictionary dict = o as IDictionary;
            var go = new BackendGameObjectInfo(dict);
            gameObjects.AddGameObject(go);
        }

        return gameObjects;
    } // end GetGameObjectsFromResponse

	/// <summary>
	/// Of the five GetUserInfo overloads, the two that take ranking send VERSION_3_1 and the others
	/// VERSION; objectIds, typesCount and entityGameKeys are caller-formatted strings passed
	/// through.
	/// </summary>
	public static void GetUserInfo(int userId, int ranking, 
		string objectIds, string typesCount, string entityGameKeys,
		Action <bool, BackendResponse> onDone = null)
	{
		Backend.instance.InvokeBackend(new Dictionary<string, string>()
		{
			{ "action", "GetUserInfo" },
			{ "userId", userId.ToString() },
			{ "ranking", ranking.ToString() },
			{ "objectIds", objectIds },
			{ "typesCount", typesCount },
			{ "entityGameKeys", entityGameKeys },
			{ "version", VERSION_3_1 }
		}, (result) => OnDone(result, onDone));
	} // end GetUserInfo

	/// <summary>
	/// Adds fbAppId to the ranked form.
	/// </summary>
	public static void GetUserInfo(int userId, int ranking, 
		string objectIds, string typesCount, string entityGameKeys, string fbAppId,
		Action <bool, BackendResponse> onDone = null)
	{
		Backend.instance.InvokeBackend(new Dictionary<string, string>()
		{
			{ "action", "GetUserInfo" },
			{ "userId", userId.ToString() },
			{ "ranking", ranking.ToString() },
			{ "objectIds", objectIds },
			{ "typesCount", typesCount },
			{ "entityGameKeys", entityGameKeys },
			{ "fbAppId", fbAppId },
			{ "version", VERSION_3_1 }
		}, (result) => OnDone(result, onDone));
	} // end GetUserInfo

	/// <summary>
	/// Form without ranking, sent with VERSION.
	/// </summary>
	public static void GetUserInfo(int userId, 
		string objectIds, string typesCount, string entityGameKeys,
		Action <bool, BackendResponse> onDone = null)
	{
		Backend.instance.InvokeBackend(new Dictionary<string, string>()
		{
			{ "action", "GetUserInfo" },
			{ "userId", userId.ToString() },
			{ "objectIds", objectIds },
			{ "typesCount", typesCount },
			{ "entityGameKeys", entityGameKeys },
			{ "version", VERSION }
		}, (result) => OnDone(result, onDone));
	} // end GetUserInfo


    /// <summary>
    /// Minimal form with just an info string.
    /// </summary>
    public static void GetUserInfo(int userId, string info,
        Action<bool, BackendResponse> onDone = null)
    {
		Backend.instance.InvokeBackend(new Dictionary<string, string>()
		{
			{ "action", "GetUserInfo" },
			{ "userId", userId.ToString() },
			{ "info", info },
			{ "version", VERSION }
		}, (result) => OnDone(result, onDone));
    } // end GetUserInfo3

	/// <summary>
	/// Adds fbAppId to the form without ranking.
	/// </summary>
	public static void GetUserInfo(int userId, 
		string objectIds, string typesCount, string entityGameKeys, string fbAppId,
		Action <bool, BackendResponse> onDone = null)
	{
		Backend.instance.InvokeBackend(new Dictionary<string, string>()
		{
			{ "action", "GetUserInfo" },
			{ "userId", userId.ToString() },
			{ "objectIds", objectIds },
			{ "typesCount", typesCount },
			{ "entityGameKeys", entityGameKeys },
			{ "fbAppId", fbAppId },
			{ "version", VERSION }
		}, (result) => OnDone(result, onDone));
	} // end GetUserInfo


	public static void UpdateOwnership(int entitiId, BackendObjectDefinition objectDefinition, BackendExtraData extraData, 
		ConsecutionMotiveV3 motive = ConsecutionMotiveV3.buy, string gameName = null,
		Action <bool, BackendResponse> onDone = null)
    {
        // Sends the extra data as three comma-joined lists; the object definition's keys are
        // merged last.
        Dictionary <string, string> parameters = new Dictionary<string, string>()
        {
            { "action", "UpdateOwnership" },
			{ "entityId", entitiId.ToString() },
			{ "properties", StringUtil.Join(",", extraData.Properties) },
			{ "integers", StringUtil.Join(",", extraData.Integers) },
			{ "floats", StringUtil.Join(",", extraData.Floats) },
			{ "version", VERSION_3_1 }
        };

		// giveIt is true only when a motive other than none and a gameName are both given. With
		// the defaults, motive buy and gameName null, giveIt is false and neither key is sent;
		// passing a gameName switches it on.
		bool giveIt = false;
		if(motive != ConsecutionMotiveV3.none && gameName != null)
		{
			giveIt = true;
			Dictionary <string, string> giveParameters = new Dictionary<string, string>()
			{
				{ "motive", motive.ToString() },
				{ "gameName", gameName }
			};
			DictionaryUtil.AddAll(giveParameters, parameters);
		}
		// giveIt is always sent, as True or False.
		parameters["giveIt"] = giveIt.ToString();

        // The definition's data is merged after the give keys.
        DictionaryUtil.AddAll(objectDefinition.Data, parameters);

        Backend.instance.InvokeBackend(parameters, (result) =>
        {
            OnDone(result, onDone);
        });

    } // end UpdateOwnership


    // usuarios y personajes
    public static void SetUserInfo(BackendUserInfo userInfo, Action<bool, BackendResponse> onDone = null)
    {
		// Starts from the extra data lists, then adds one key per BackendUserInfoKey member whose
		// value in userInfo is not null, named after the enum member.
		var dic = new Dictionary <string, string>()
		{
			{ "action", "SetUserInfo" },
			{ "properties", StringUtil.Join(",", userInfo.ExtraData.Properties) },
			{ "integers", StringUtil.Join(",", userInfo.ExtraData.Integers) },
			{ "floats", StringUtil.Join(",", userInfo.ExtraData.Floats) },
			{ "version", VERSION_3_1}
		};

		// Enum.GetValues walks every declared member, so a new member of BackendUserInfoKey is
		// sent here without further changes.
		foreach (BackendUserInfoKey key in Enum.GetValues(typeof(BackendUserInfoKey)))
		{
			var value = userInfo[key];
			if (value != null)
			{
				// Values are sent as their ToString text.
				dic[key.ToString()] = value.ToString();
			}
		}

		Backend.instance.InvokeBackend(dic, (result) =>
		               {
			OnDone(result, onDone);
		});
    } // end SetUserInfo

    public static void GetLocalInfo(Action<bool, BackendResponse, BackendLocalInfo> onDone = null)
    {
        // Parses the response into a BackendLocalInfo only on success, and the callback gets null
        // on failure. When onDone is null OnDone is skipped, so a failure then raises no error
        // event.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "GetLocalInfo" },
            { "version", VERSION }
        }, (result) =>
        {
            if (onDone != null)
            {
                OnDone(result, (ok, response) =>
                {
                    BackendLocalInfo localInfo = null;
                    if (ok)
                    {
                        localInfo = new BackendLocalInfo(response.Response);
                    }
                    onDone(ok, response, localInfo);
                });
            }
        });
    } // end GetLocalInfo

    // EntityKeyAvailable
	public static void EntityKeyAvailable (string community, string entityKey, Action <bool, BackendResponse> onDone = null)
    {
        // Checks whether entityKey is free within the community; the answer stays in the raw
        // response.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
		{
			{ "action", "EntityKeyAvailable" },
			{ "community", community },
			{ "entityKey", entityKey },
			{ "version", VERSION_3_1 }
		}, (r) => OnDone(r, onDone));
    }

    /// <summary>
    /// Gives both classes one error path: every response here goes through BackendMethods.OnDone
    /// and its onBackendError event.
    /// </summary>
    private static void OnDone(BackendResponse result, Action<bool, BackendResponse> onDone = null) {
        BackendMethods.OnDone(result, onDone);
    }

    // DataMethods
    public static void DataPut(string community,
        string dataKey,
        string gameName = null, string listKey = null, string dictionaryKey = null,
        string properties = null, string integers = null, string floats = null,
        Action<bool, BackendResponse> onDone = null)
    {
        // The data is addressed by community and dataKey, optionally narrowed by gameName, listKey
        // and dictionaryKey; optional values left null are placed in the dictionary as null and
        // passed to InvokeBackend that way.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "DataPut" },
            { "community", community },
            { "gameName", gameName },
            { "listKey", listKey },
            { "dictionaryKey", dictionaryKey },
            { "dataKey", dataKey },
            { "properties", properties },
            { "integers", integers },
            { "floats", floats },
            { "version", VERSION_3_1}
        }, (r) => OnDone(r, onDone));
    }

    public static void DataRemove(string community,
        string dataKey,
        string gameName = null, string listKey = null, string dictionaryKey = null,
        Action<bool, BackendResponse> onDone = null)
    {
        // Same addressing as DataPut, without the value lists.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "DataRemove" },
            { "community", community },
            { "gameName", gameName },
            { "listKey", listKey },
            { "dictionaryKey", dictionaryKey },
            { "dataKey", dataKey },
            { "version", VERSION_3_1}
        }, (r) => OnDone(r, onDone));
    }

    public static void DataGet(string community,
        string gameName = null, string listKey = null, string dictionaryKey = null, string dataKey = null,
        Action<bool, BackendResponse> onDone = null)
    {
        // dataKey is optional here, unlike in DataPut and DataRemove.
        Backend.instance.InvokeBackend(new Dictionary <string, string>()
        {
            { "action", "DataGet" },
            { "community", community },
            { "gameName", gameName },
            { "listKey", listKey },
            { "dictionaryKey", dictionaryKey },
            { "dataKey", dataKey },
            { "version", VERSION_3_1}
        }, (r) => OnDone(r, onDone));
    }


    /////                       START GLOBAL EVENTS METHODS                  /////

    public static void NotifyEvent(string community, string context, BackendExtraData data = null,
		string gameName = null, int? entityId = null, string deviceId = null,
		string device = null, string model = null, string date = null,
		Action<bool, BackendResponse> onDone = null)
	{
		// Starts with the required keys; each optional value is added below only when present.
		Dictionary <string, string> dictionary = new Dictionary<string, string>()
		{
			{ "action", "NotifyEvent" },
			{ "community", community },
			{ "context", context },
			{ "version", VERSION_3_1}
		};

		// A null data leaves out properties, integers and floats.
		if (data != null) {
			dictionary ["properties"] = StringUtil.Join(",", data.Properties);
			dictionary ["integers"] = StringUtil.Join(",", data.Integers);
			dictionary ["floats"] = StringUtil.Join(",", data.Floats);
		}
		// Null and empty strings are both skipped for gameName, deviceId, device and model.
		if (!string.IsNullOrEmpty(gameName)) {
			dictionary ["gameName"] = gameName;
		}
		if (entityId != null) {
			dictionary ["entityId"] = entityId.Value.ToString();
		}
		if (!string.IsNullOrEmpty(deviceId)) {
			dictionary ["deviceId"] = deviceId;
		}
		if (!string.IsNullOrEmpty(device)) {
			dictionary ["device"] = device;
		}
		if (!string.IsNullOrEmpty(model)) {
			// model is sent under the key deviceModel.
			dictionary ["deviceModel"] = model;
		}
		// date is only checked for null, so an empty date string is still sent.
		if (date != null) {
			dictionary ["date"] = date;
		}


		// OnDone is called even with no callback, so failures still reach onBackendError.
		Backend.instance.InvokeBackend(dictionary, (result) =>
		{
			OnDone(result, onDone);
		});
	} // end NotifyEvent

	/////                           END GLOBAL EVENTS METHODS                  /////
}
