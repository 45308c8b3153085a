/*
 * Caches a user's profile data and achievement counts fetched from the backend. info holds the
 * GetUserInfo response, keyed by object id strings. idToAmount maps achievement object ids to the
 * amounts returned by GetEntityObjects. The getters return null, an empty string or zero when an
 * entry is absent. Loads are asynchronous: each clears its cache at once, fills it in the callback
 * and then calls onDone with the success flag. LoadInfoAndObjects chains the two loads and clears
 * both caches if either one fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Util;

public class UserInfo
{
	/// <summary>
	/// Marks that no user is loaded. Only a successful info load changes userId, and Clear does not
	/// reset it.
	/// </summary>
	private const int NO_USERID = -1;

	public int userId { get; private set; }

	private Dictionary<string, object> info;
	private Dictionary<int, int> idToAmount;

	public UserInfo()
	{
		userId = NO_USERID;
		info = new Dictionary<string, object>();
		idToAmount = new Dictionary<int, int>();
	}

	public object GetValue(string key)
	{
		return info.ContainsKey (key) ? info[key] : null;
	}

	public object GetProperties(string key) {
		// Returns null when the key is missing or its value is not a dictionary. If the dictionary
		// has no "properties" entry, the indexer throws KeyNotFoundException.
		Dictionary<string, object> objectInfo = info.ContainsKey (key) ? info[key] as Dictionary<string, object> : null;
		object properties = null;
		if (objectInfo != null) {
			properties = objectInfo ["properties"];
		}
		return properties;
	}

	public string GetLastPlayedGame() {
		// The key is the numeric id of "lastplayedgame" as a string. The result is the first list
		// element, or an empty string when the list is missing or empty.
		object lastPlayedGameProperty = GetProperties (PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("lastplayedgame").ToString());
		string lastPlayedGame = string.Empty;
		if(lastPlayedGameProperty != null)
		{
			List<object> propertiesLastPlayedGame = lastPlayedGameProperty as List<object>;
			if(propertiesLastPlayedGame != null && propertiesLastPlayedGame.Count > 0)
			{
				lastPlayedGame = propertiesLastPlayedGame[0].ToString();
			}
		}
		return lastPlayedGame;
	}
	
	public int GetObjectAmount(int id)
	{
		int amount = 0;
		if(idToAmount.ContainsKey(id))
			amount = idToAmount[id];
		return amount;
	}

	public void LoadInfo3(int userId, int objectId, string concreteGameName, string progId_points, string type_object_achievement, BackendRankingPeriodType ranking,
	                      Action<bool> onDone)
	{
		// Cleared before the request, so readers find no old data while it is pending.
		info.Clear();
		BackendMethods3.GetUserInfo(userId, (int)ranking, objectId.ToString(), type_object_achievement, concreteGameName,
		       (bool b_ok, BackendResponse result) => {
					if (b_ok) {
						// The response is kept only if it contains the points object id. Otherwise
						// info is cleared, but onDone still receives true.
						if (result.Response.ContainsKey(PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(progId_points).ToString())) {
							info = result.Response;
							this.userId = userId;
						} else {
							info.Clear();
						}
					}
					else {
						 info.Clear();
			       	}
					onDone(b_ok);
				});
	}

	public void LoadInfo3(int userId, string[] objectIds, string concreteGameName, string[] objectTypes, BackendRankingPeriodType ranking,
	                      Action<bool> onDone)
	{
		info.Clear();
		// Values are sent comma-joined. For example, ids {"12","34"} become "12,34", and a game
		// name "g" becomes "g,g".
		BackendMethods3.GetUserInfo(userId, (int)ranking, string.Join(",", objectIds), string.Join(",", objectTypes), string.Join(",", new string[]{concreteGameName, concreteGameName}),
		       (bool b_ok, BackendResponse result) => {
					if (b_ok) {
						info = result.Response;
						this.userId = userId;
					}
					else {
						info.Clear();
					}
					onDone(b_ok);
				});
	}

	public void LoadObjects(int userId, string concreteGameName, Action<bool> onDone)
	{
		idToAmount.Clear();
		BackendMethods3.GetEntityObjects(userId,
		                  (bool ok, BackendResponse response, List<BackendEntityObject> objects) => {
					if(ok)
					{
						for (int i = 0; i < objects.Count; i++) {
							BackendEntityObject entityObject = objects[i];
							// Null entries and types other than "achievement" are skipped. Add
							// throws ArgumentException if an id repeats.
							if (entityObject != null && entityObject.Type == "achievement")
							{
								int id = entityObject.Id;
								int amount = entityObject.Amount;
								idToAmount.Add(id, amount);
							}
						}
					}
					else {
						idToAmount.Clear();
					}
					onDone(ok);
				});
	}

	public void LoadInfoAndObjects(int userId, string concreteGameName, string progId_points, string fbAppId, string type_object_achievement, Action<bool> onDone)
	{
		// The order is the points id, then the last-played-game id. The types pair with it, so the
		// second type is empty.
		string[] ids = new string[] {PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(progId_points).ToString(), PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId("lastplayedgame").ToString()};
		string[] types = new string[] {type_object_achievement, string.Empty};
		LoadInfo3(userId, ids, concreteGameName, types, BackendRankingPeriodType.global,
		          (bool infoOk) => {
					if(infoOk) {
						// Objects are requested only after the info load succeeds, so onDone is
						// called exactly once on each path.
						LoadObjects(userId, concreteGameName,
						            (bool objectsOk) => {
									if(!objectsOk) {
										Clear();
									}
									onDone(objectsOk);
								});
					}
					else {
						Clear();
						onDone(false);
					}
				});
	}

	/// <summary>
	/// Empties both caches but leaves userId unchanged.
	/// </summary>
	private void Clear() {
		info.Clear();
		idToAmount.Clear();
	}
}
