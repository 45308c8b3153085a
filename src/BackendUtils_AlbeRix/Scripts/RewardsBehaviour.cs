/*
 * Shows the rewards popup for a login, a level-up or a VIP grant, and steps through several
 * level-ups one popup at a time. Launch or getAwards(int) requests rewards from the backend, and
 * DealWithRewards writes the new totals into the account. The grid is then rebuilt with one
 * RewardBehaviour per reward, and a repositioning pass is deferred to the end of the frame. Each
 * Hide either closes the popup or asks for the rewards of the next level, driven by the shared
 * initialLevel, levelShown and level fields. The launch state moves through OnGoing, Show and
 * Finished, and observers poll it through GetState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyteTec.Concurrent;
using CyteTec.Localization;
using UnityEngine;

[Serializable]
public class RewardsBehaviour : MonoBehaviour, ILaunchObserver, ILaunchable
{
	/// <summary>
	/// Popup child of this object; its own active flag is what IsShown reports.
	/// </summary>
	private GameObject popup;

	private Transform grid;

	private GameObject levelUp;

	private GameObject vip;

	/// <summary>
	/// Read by observers through GetState, and written by Reset, Hide and both reward requests.
	/// </summary>
	private LaunchState state;

	private int initialLevel;

	/// <summary>
	/// Level whose rewards are currently on screen; Hide compares it with level to decide whether
	/// more level-ups remain.
	/// </summary>
	private int levelShown;

	private int level;

	/// <summary>
	/// Borrowed from the notifications queue in Awake; the gameName overload of getAwards
	/// broadcasts on it when a request fails.
	/// </summary>
	private TaskQueue taskQueue;

	/// <summary>
	/// Copied into a list because only the first two values are read by index; fewer than two
	/// parameters throws from the list indexer.
	/// </summary>
	void ILaunchable.Launch(IEnumerable<object> parameters)
	{
		var parametersList = new List<object>();
		foreach (var parameter in parameters)
		{
			parametersList.Add(parameter);
		}

		this.initialLevel = Convert.ToInt32(parametersList[0]);
		this.level = Convert.ToInt32(parametersList[1]);
		this.levelShown = this.initialLevel;

		// A value of 0 requests login rewards rather than level-up rewards.
		getAwards(this.initialLevel);
	}

	void ILaunchObserver.Reset()
	{
		this.state = LaunchState.Reset;
	}

	LaunchState ILaunchObserver.GetState()
	{
		return this.state;
	}
	// Use this for initialization
	void Awake()
	{
		// FindChild returns null for a missing path, so a popup without these children throws
		// here; everything else relies on these cached references.
		this.popup = this.transform.FindChild("Popup").gameObject;
		this.grid = this.transform.FindChild("Popup/Rewards/Grid");
		this.levelUp = this.transform.FindChild("Popup/LevelUp").gameObject;
		this.vip = this.transform.FindChild("Popup/Vip").gameObject;
		this.taskQueue = PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue;
	}

	void Start()
	{
		// Clears whatever children the table holds before the first reward request fills the grid.
		var children = this.grid.GetComponent<UITablePositioned>().children;
		foreach (var t in children)
		{
			GameObject.Destroy(t.gameObject);
		}
	}

	/// <summary>
	/// Example: launched with 3 and 5, the popup first shows level 3; the first Hide requests level
	/// 4, the next requests level 5, and the third closes the popup because levelShown equals
	/// level.
	/// </summary>
	public void Hide()
	{
		this.state = LaunchState.Finished;
		if (this.level == this.levelShown)
		{
			PerpetuousObjectBehaviour.Instance.MenuController.Hide(this.gameObject, MenuShownAs.Popup);
		}
		else
		{
			GetAwardsByLevel(this.levelShown, this.level);
		}
	}


	private void GetAwardsByVIP()
	{
		getAwards(AlbeRixConfig.GameName, RewardSituation.vip, null, ok =>
			{
				if (ok)
				{
					this.levelUp.SetActive(false);
					this.vip.SetActive(true);
					StartCoroutine(WaitForReposition());
				}
			});
	}

	IEnumerator WaitForReposition()
	{
		yield return new WaitForEndOfFrame();
		this.grid.GetComponent<UITablePositioned>().Reposition();
	}

	public void GetAwardsByLevel(int oldLevel, int level)
	{
		this.initialLevel = oldLevel;
		this.level = level;
		// levelShown moves forward before the request completes, so a further Hide steps on even
		// if this request fails.
		this.levelShown = this.initialLevel + 1;
		var context = new Dictionary<string, string>
            {
                {"level", this.levelShown.ToString()}
            };


		// The shared handler below rebuilds the grid before this callback runs, so the level label
		// and panel switch happen after the rewards are already in place.
		getAwards("Default", RewardSituation.levelup, context, ok =>
		   {
			   if (ok)
			   {

                   
                   int lastLevelObjectId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.LastLevelProgid);
                   // Records the shown level on the backend's last-level object; a failure is only
                   // logged and does not change the popup.
                   BackendMethods3.NotifyObjectAction(new BackendObjectDefinition(lastLevelObjectId), ConsecutionMotiveV3.level,
                                                      PerpetuousObjectBehaviour.Instance.Account.UserId, AlbeRixConfig.GameName,
                                                      this.levelShown, ObjectAction3.set,
                                                      (notifyOk, notifyMessage) =>
                                                      {
                                                          if (!notifyOk)
                                                          { Logging.LogWarning(notifyMessage.Error.ToString(), null); }
                                                      });

				   var levelLabel = this.levelUp.transform.FindChild("Level/LevelLabel").GetComponent<MultiLabel>();
				   levelLabel.text = this.levelShown.ToString();

				   if (Backend.instance.IsAnonymous())
				   {
				   		MessagePopupPredefined.ShowJoin(false);
				   }

				   this.levelUp.SetActive(true);
				   this.vip.SetActive(false);
				   StartCoroutine(WaitForReposition());
			   }
		   });
	}

	/// <summary>
	/// Unlike getAwards(int), a failed request leaves state unchanged and broadcasts an empty
	/// message on the task queue; onDone receives the result either way.
	/// </summary>
	private void getAwards(string gameName, RewardSituation rewardSituation, Dictionary<string, string> context, Action<bool> onDone)
	{
		BackendMethods3.GetRewards(gameName, rewardSituation, PerpetuousObjectBehaviour.Instance.Account.UserId,
								   ConsecutionMotiveV3.got, AlbeRixConfig.Community, AlbeRixConfig.Community, "Default", context,
								   (ok, message) =>
								   {
									   if (ok)
									   {
										   var rewards = (List<object>) message.Response["rewards"];
										   // The callback is invoked at most once per reward, and
										   // only when the special skin was not owned before.
										   var rewardsDealt = DealWithRewards(rewards, () => MessagePopupPredefined.ShowTaskUnlockSkin(AlbeRixConfig.SpecialSkinProgid));

										   // Each child is detached before Destroy because Destroy
										   // is deferred to the end of the frame; without
										   // detaching, childCount would never drop and the loop
										   // would not end.
										   while (grid.childCount > 0)
										   {
											   Transform child = grid.GetChild(0);
											   child.parent = null;
											   Destroy(child.gameObject);
										   }
										   int count = 0;
										   foreach (var reward in rewardsDealt)
										   {
											   int objectId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(reward.ProgId);
											   int total = reward.Total;
											   var backendObject = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[objectId];
											   // Rewards whose object is missing from the game info
											   // are logged and left out of the grid, but their
											   // totals have already been applied to the account.
											   if (backendObject == null)
											   {
												   Logging.LogWarning("Reward not found: {0}", new Dictionary<object, object>
															   {
																   {"objectId", objectId},
																   {"progId", reward.ProgId}
															   }.JsonEncode());
												   continue;
											   }

											   // bool.Parse accepts "true" or "false" in any case;
											   // a missing value throws.
											   int amount = bool.Parse(backendObject["showamount_in_reward"] as string) ? reward.Amount : 0;
											   string text = CyteTec.Localization.Localization.Localize(backendObject["text_in_reward"] as string);
											   string sprite = backendObject["sprite"] as string;
											   string name = backendObject["name"] as string;
											   string progId = reward.ProgId;

											   string objectType = backendObject["type"] as string;
											   if (objectType.Equals("sticker"))
											   {
												   GameStats.Instance.Add("stickers", 1f);
												   string collectionText = (backendObject["info"] as Dictionary<string, object>)["idCollection"] as string;
												   int collectionId = int.Parse(collectionText);
												   CheckCollectionStickers(collectionId);
											   }
											   else if (objectType.Equals("skin"))
											   {
												   GameStats.Instance.Add("roomsUnlocked", 1f);
											   }

											   var rewardBehaviour = RewardBehaviour.NewInstance(amount, text, sprite);
											   rewardBehaviour.transform.parent = this.grid.transform;
											   rewardBehaviour.transform.localScale = Vector3.one;
											   rewardBehaviour.transform.localPosition = Vector3.zero;
											   // Example: the third reward named "gem" becomes
											   // "02_gem"; zero padding keeps names in received
											   // order when sorted, up to 100 rewards.
											   rewardBehaviour.name = string.Format("{0:00}_{1}", count++, name);
										   }

										   StartCoroutine(WaitForReposition());
										   this.state = LaunchState.Show;
									   }
									   else
									   {
										   this.taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
									   }

									   if (onDone != null)
									   {
										   onDone(ok);
									   }
								   });
	}

	/// <summary>
	/// Each reward map must hold int values for "id", "amount" and "total" and a string "progId",
	/// or the casts throw. The account is updated to the reward's total, not incremented by its
	/// amount.
	/// </summary>
	public List<RewardDealed> DealWithRewards(List<object> rewards, Action showPopup = null)
	{
		var rewardsDealt = new List<RewardDealed>();
		foreach (var reward in rewards)
		{
			var rewardMap = (Dictionary<string, object>) reward;
			int id = (int) rewardMap["id"];
			int amount = (int) rewardMap["amount"];
			string progId = (string) rewardMap["progId"];
			int total = (int) rewardMap["total"];
			// Default kept for points; every branch below assigns its own type.
			RewardDealed.RewardType type = RewardDealed.RewardType.experience;
			if (progId.Equals(AlbeRixConfig.ProgIdPoints))
			{
				type = RewardDealed.RewardType.experience;
				PerpetuousObjectBehaviour.Instance.Account.Points = total;
			}
			else if (progId.Equals("credits"))
			{
				type = RewardDealed.RewardType.credits;
				PerpetuousObjectBehaviour.Instance.Account.Credits = total;
			}
			else if (progId.Equals(AlbeRixConfig.SpecialSkinProgid))
			{
				type = RewardDealed.RewardType.userObject;		
				// The owned amount is checked before it is overwritten below, so the popup fires
				// only on the first acquisition.
				if (PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(progId) == 0 && showPopup != null)
				{
					showPopup();
				}
				PerpetuousObjectBehaviour.Instance.Account.SetUserObjectAmount(progId, total);
			}
			else
			{
				type = RewardDealed.RewardType.userObject;
				PerpetuousObjectBehaviour.Instance.Account.SetUserObjectAmount(progId, total);
			}

			

			rewardsDealt.Add(new RewardDealed(type, id, progId, amount, total));
		}
		return rewardsDealt;
	}

	/// <summary>
	/// Value 0 sends the login situation with no context; any other value sends a levelup situation
	/// with that level in the context.
	/// </summary>
	public void getAwards(int value)
	{
		this.state = LaunchState.OnGoing;
		Dictionary<string, string> context;

		if (value == 0)
		{
			context = null;
		}
		else
		{
			context = new Dictionary<string, string>
				{
					{"level", value.ToString()}
				};
		}
		var objectId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.LastLevelProgid);
		var situation = (value == 0 ? RewardSituation.login : RewardSituation.levelup);
		var userid = PerpetuousObjectBehaviour.Instance.Account.UserId;

		BackendMethods3.GetRewards(AlbeRixConfig.GameName, situation, userid,
									ConsecutionMotiveV3.got, AlbeRixConfig.BackendEngine, AlbeRixConfig.Community, AlbeRixConfig.Community, context,
		(ok, message) =>
		{
			if (ok)
			{
				var rewards = (List<object>)message.Response["rewards"];

				var rewardsDealt = DealWithRewards(rewards, () => MessagePopupPredefined.ShowTaskUnlockSkin(AlbeRixConfig.SpecialSkinProgid));

				while (grid.childCount > 0)
				{
					Transform child = grid.GetChild(0);
					child.parent = null;
					Destroy(child.gameObject);
				}

				int count = 0;
				foreach (var reward in rewardsDealt)
				{

					int Id_object = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(reward.ProgId);
					int total = reward.Total;
					var backendObject = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[Id_object];
					if (backendObject == null)
					{
						Logging.LogWarning("Reward not found: {0}", new Dictionary<object, object>
							{
								{"objectId", Id_object},
								{"progId", reward.ProgId}
							}.JsonEncode());
						continue;
					}
					
					int amount = bool.Parse(backendObject["showamount_in_reward"] as string) ? reward.Amount : 0;
					string text = backendObject["text_in_reward"] as string;
					string sprite =  backendObject["sprite"] as string;
					string name = backendObject["name"] as string;
					string progId = reward.ProgId;
					string type = backendObject["type"] as string;
					if (type.Equals("sticker"))
					{
						GameStats.Instance.Add("stickers", 1f);
						string collectionText = (backendObject["info"] as Dictionary<string, object>)["idCollection"] as string;
						int collectionId = int.Parse(collectionText);
						CheckCollectionStickers(collectionId);
					}
					else if (type.Equals("skin"))
					{
						GameStats.Instance.Add("roomsUnlocked", 1f);
					}
					var rewardBehaviour = RewardBehaviour.NewInstance(amount, text, sprite);
					rewardBehaviour.transform.parent = this.grid.transform;
					rewardBehaviour.transform.localScale = Vector3.one;
					rewardBehaviour.transform.localPosition = Vector3.zero;
					rewardBehaviour.name = string.Format("{0:00}_{1}", count++, name);
				}

				// The level label is only rewritten for level-up requests; login rewards leave it
				// as it was.
				if (value != 0)
				{
					var levelLabel = this.levelUp.transform.FindChild("Level/LevelLabel").GetComponent<MultiLabel>();
					levelLabel.text = value.ToString();
				}

				if (Backend.instance.IsAnonymous())
				{
					MessagePopupPredefined.ShowJoin(false);
				}

				StartCoroutine(WaitForReposition());
				this.state = LaunchState.Show;

			}
			else
			{
				// A failed request ends the launch, so observers see Finished without the popup
				// being shown.
				this.state = LaunchState.Finished;
			}

		});
	}


	/// <summary>
	/// Collects every sticker object in the given collection; if the user does not yet own the
	/// collection object and owns at least one of each of these stickers, it reports the collection
	/// to the backend. A collection with no sticker objects counts as complete.
	/// </summary>
	public void CheckCollectionStickers(int collectionId)
	{
		var listStickers = new List<int>();
		foreach (var id in PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetIdsByType("sticker"))
		{
			var backendObject = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[id];

			if (backendObject == null)
			{
				continue;
			}
			var backendObjectCollection = int.Parse(backendObject["idCollection"].ToString());
			if (backendObjectCollection == collectionId)
			{
				listStickers.Add(id);
			}
		}
		if (PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(collectionId) <= 0)
		{
			bool complete = true;
			foreach(var stickerID in listStickers)
			{
				// Stops at the first sticker the user does not own.
				complete = PerpetuousObjectBehaviour.Instance.Account.GetUserObjectAmount(stickerID) > 0;
				if(!complete)
				{
					break;
				}
			}
			if(complete)
			{
				BackendMethods3.NotifyObjectConsecution3(
					collectionId,
					ConsecutionMotiveV3.got,
					PerpetuousObjectBehaviour.Instance.Account.UserId,
					AlbeRixConfig.GameName,
					1,
					(ok, result) =>
					{
						if (ok)
						{
							// The local amount is set only after the backend confirms, so a failed
							// call leaves the collection unowned and it is checked again on the
							// next sticker reward.
							PerpetuousObjectBehaviour.Instance.Account.SetUserObjectAmount(collectionId, 1);

							GameObject messagePopup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup("MessagePopup");
							messagePopup.GetComponent<MessagePopupBehaviour>().
								ShowTask("achievements",
										 "¡Enhorabuena! Has completado una colección. No dejes de visitarla y presume ante tus amigos",
										 null, "Aceptar");
						}
						else
						{
							MessagePopupPredefined.ShowError(Backend.instance.lastError);
						}
					});
			}
		}
		
	}

	/// <summary>
	/// Reflects only the popup child's own active flag, not whether its parents are active.
	/// </summary>
	public bool IsShown
	{
		get
		{
			return popup.activeSelf;
		}
	}
}
