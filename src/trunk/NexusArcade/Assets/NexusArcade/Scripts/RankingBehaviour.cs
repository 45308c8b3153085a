/*
 * Runs the ranking screen by keeping a window of loaded positions, from initialEntry to
 * finalEntry, in pages of entriesPerPage. It uses the GetPointsRanking component on the users grid
 * to load ranges and scroll to a position. GoTo is the central step: if the position is outside
 * the window, it loads the page that holds it and calls itself again; otherwise it scrolls. Search
 * mode replaces the window with pages of users found by nick. Each found user's info is fetched
 * one by one and gathered in searchedEntries before the list is shown. The static Instance lets
 * the grid ask for the next page when the player's row is not loaded.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RankingBehaviour : MonoBehaviour 
{
	#region Static
	
    private static RankingBehaviour instance = null;
	
    /// <summary>
    /// Only subclasses can set the singleton.
    /// </summary>
    public static RankingBehaviour Instance
    {
        get
        {
            return instance;
        }
        protected set
        {
            instance = value;
        }
	}

	#endregion
	
	#region Internal data
    GameObject withoutScore;

    protected enum SearchDirection
    {
        forwards = 0,
        backwards
    }


    //! \brief Period Cicle
    protected BackendRankingPeriodType[] periodCicle;

    //! \brief Ranking elements
    protected GetRanking getRanking;

    protected UILabel previousLabel;
    protected MultiLabel currentLabel;
    protected UILabel nextLabel;
    protected UILabel[] labelsRanking;

    protected UIInput searchInput;

    protected List<object> searchedEntries;

    private int initialEntry;
    private int finalEntry;
	
	private int entriesPerPage;

    protected int periodIndex;

    //! \brief Seeking findings of which indexes to which
    protected int initialSearchedIndex;
    protected int finalSearchedIndex;

    //! \brief Wanted nick
    protected string searchedNick;
    protected bool searchMode;
    protected bool lookForMode;
	#endregion
	
	#region Properties
	public int InitialEntry
	{
		get { return initialEntry; }
	}
	
	public int FinalEntry
	{
		get { return finalEntry; }
	}
	#endregion
	
	#region Unity Standard Messages
	void Awake()
	{
        // An existing instance is itself a RankingBehaviour, and a destroyed one compares equal to
        // null, so each Awake ends up setting Instance to the newest component.
        if (Instance == null || (Instance != null && Instance.GetComponent<RankingBehaviour>() != null))
        {
            Instance = this;
        }

		withoutScore = transform.FindChild("WithoutScore").gameObject;
		getRanking = transform.FindChild("Clipped Panel/Users Grid").GetComponent<GetPointsRanking>();

		// The page size is taken from the grid component, so page requests match the number of
		// rows it holds.
		entriesPerPage = getRanking.numEntries;

        searchInput = transform.FindChild("Ranking Panel/Center Anchor/Look For").GetComponent<UIInput>();

        periodIndex = 0;

		withoutScore.SetActive(false);

        searchedEntries = new List<object>();

        // There is only one period and periodIndex stays 0 in this class, so every request uses
        // the global ranking.
        periodCicle = new BackendRankingPeriodType[]{BackendRankingPeriodType.global};
	}
	
	void Start()
	{
		GoFirst();
	}
	#endregion

	#region Methods
	
	void Clear()
	{
		withoutScore.SetActive(false);
		searchedEntries.Clear();
		searchedNick = string.Empty;
		getRanking.Clear();
		
        // These opposite extremes make the window empty, so the next GoTo call for any position
        // takes the loading branch.
        initialEntry = Int32.MaxValue;
        finalEntry = Int32.MinValue;

        // searchMode is not reset here; UnsuccessfullSearch does that.
        lookForMode = false;
	}

    void GoFirst()
    {	
		if(lookForMode)Clear();
		// While a load is running, the call is dropped and not queued.
		if(getRanking.Loading == false)
		{
			GoTo(1);
		}
    }

    void LookFor()
    {
		if(getRanking.Loading == false)
		{
	        // The typed nick is trimmed. An empty result makes FindUsers go back to the normal
	        // ranking.
	        searchedNick = searchInput.text.Trim();
	        searchMode = true;
	        searchedEntries.Clear();
	        FindUsers(1, entriesPerPage, SearchDirection.forwards);
		}
    }
	
	public void NextPage()
	{
		if(!searchMode)
		{
			// With a window of 1..20 and 20 entries per page, this requests positions 21..40.
			GetRankingRange(periodCicle[periodIndex], finalEntry + 1, finalEntry + entriesPerPage);
		}
		else
		{
			FindUsers(finalSearchedIndex + 1, finalSearchedIndex + entriesPerPage, SearchDirection.forwards);
		}
	}
	
	public void PreviousPage()
	{
        if (!searchMode)
        {
            // The request is made only when the window is past the first page. From 21..40 it
            // requests 1..20. The wrapper then sets finalEntry to 20, so the callback scrolls to
            // position 19.
            if (finalEntry > entriesPerPage)
            {
                GetRankingRange(periodCicle[periodIndex],
                                     initialEntry - entriesPerPage,
                                     initialEntry - 1,
                                     (bool ok) =>
                                     {
                                         getRanking.Move(finalEntry - 1); ;
                                     });
            }
		}
        else
        {
            FindUsers(initialSearchedIndex - entriesPerPage, initialSearchedIndex - 1, SearchDirection.backwards);
        }
	}
	
	//! \brief Get the user structure indicated by id placed in a certain periodo
    void GetUserInfo(UserInfo user, int userId, BackendRankingPeriodType ranking, int index, Action<bool, UserInfo, int> onDone = null)
    {
        GameInfoBehaviour gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo;
        // index is passed through unchanged so each callback knows which user in the response it
        // belongs to.
        user.LoadInfo3(userId, gameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints), AlbeRixConfig.GameName, AlbeRixConfig.ProgIdPoints, "achievement", ranking, (success) => { onDone(success, user, index); });
    }
	
	void FindUsers(int from, int to, SearchDirection direction)
	{
		// The index must be 1 or more. Going forwards is allowed only before any results, or after
		// a full page: with 10 per page and 7 entries held, there is no next page. Going backwards
		// is stopped only by the lower bound.
		if(from >= 1 && 
		   ((direction == SearchDirection.forwards && (searchedEntries.Count <= 0 || searchedEntries.Count >=  entriesPerPage) ) || 
			direction == SearchDirection.backwards))
		{
			if( !string.IsNullOrEmpty(searchedNick) )
			{
				// Cancelling the waiting popup resets to the first page without showing the
				// not-found message.
				WaitingPopUpBehaviour.instance.Show(() => {WaitingPopUpBehaviour.instance.Hide(); UnsuccessfullSearch(false);});
				
				BackendMethods.FindUsers(searchedNick, false, AlbeRixConfig.Community, from, to, (bool ok, BackendResponse result) =>
				{
					if(ok && result.Result)
					{
						List<object> responseUsersInfo = result.Response["users"] as List<object>;
						if(responseUsersInfo.Count > 0)
						{
							Dictionary<string, object> userResponse = null;
							int userId = 0;
				
							// The search window and the visible grid change only once the backend
							// has returned at least one user.
							initialSearchedIndex = from;
			                finalSearchedIndex = to;
							
							this.getRanking.Clear();
							this.searchedEntries.Clear();
							withoutScore.SetActive(false);
							// Counts only successful lookups. When all have answered, the
							// collected entries are shown. A failed lookup only hides the popup
							// and is not counted.
							int answered = 0;
							for(int i = 0; i < responseUsersInfo.Count; ++i)
							{
								userResponse = responseUsersInfo[i] as Dictionary<string, object>;
								// If the id does not parse, TryParse leaves userId at 0.
								int.TryParse(userResponse["id"].ToString(), out userId);
								
								UserInfo user = new UserInfo();
							
								BackendRankingPeriodType period = periodCicle[periodIndex];
								
								GetUserInfo(user, userId, period, i,
				                            (bool success, UserInfo user2, int index)
											=> {
													if(success)
													{
														int points = 0;
														int pos = 0;
														Dictionary<string, object> userValue;
														string progId = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetId(AlbeRixConfig.ProgIdPoints).ToString();
														userValue = user2.GetValue(progId) as Dictionary<string, object>;
														// Users with no points entry are counted as answered
														// but are not added to the list.
														if(userValue != null) //Si el usuario tiene puntos
														{
															Dictionary<string, object> periodInfo = userValue[period.ToString()] as Dictionary<string, object>;
										
															int.TryParse(periodInfo["position"].ToString(), out pos);
															int.TryParse(periodInfo["amount"].ToString(), out points);
															Dictionary<string, object> newEntry = new Dictionary<string, object>();
															newEntry.Add("user", user2);
															newEntry.Add("position", pos);
															newEntry.Add("amount", points);
															
															searchedEntries.Add(newEntry);
														}
														
														if(++answered == responseUsersInfo.Count) 
														{
															WaitingPopUpBehaviour.instance.Hide();
															AppendSearchedEntries();
														}
													}
													else
													{
														WaitingPopUpBehaviour.instance.Hide();
													}
												}
							                );
							}
						}
						else
						{
							WaitingPopUpBehaviour.instance.Hide();
							
							// An empty page after earlier results, such as paging past the last
							// match, keeps the current results. Only a search with no results at
							// all resets the screen.
							if(this.searchedEntries.Count <= 0)
							{
								UnsuccessfullSearch();
							}
						}
					}
					else
					{
						UnsuccessfullSearch();
					}
				});
			}
			else
			{
				// A blank nick leaves the search and reloads the first page of the normal ranking.
				Clear();
				GoFirst();
			}
		}	
	}
	
	void MyPosition()
	{
		// Anonymous players have no rank, so they are asked to join instead.
		if(Backend.instance.IsAnonymous() == true)
		{
			MessagePopupPredefined.ShowJoin();
			return; 
		}
		
		if(getRanking.Loading == false)
		{
			AccountBehaviour accountInfo = PerpetuousObjectBehaviour.Instance.Account;
			
			BackendMethods3.GetRankingPosition(AlbeRixConfig.ProgIdPoints, AlbeRixConfig.Community, AlbeRixConfig.GameName, accountInfo.UserId, 1, (bool ok, BackendResponse result) =>
				{
					// Only result.Result is checked; the ok argument is not used here.
					if(result.Result)
					{
						Clear();
						
						int pos = 0;
						Dictionary<string, object> jsonPositions = null;
						jsonPositions = result.Response[BackendRankingPeriodType.global.ToString()] as Dictionary<string, object>;
						int.TryParse(jsonPositions["position"].ToString(), out pos);
						
						// Position 0 or a value that does not parse means the player has no score,
						// so the no-score notice is shown.
						if(pos > 0)
						{	
							GoTo(pos, true);
						}
						else
						{
							withoutScore.SetActive(true);	
						}
					}
				}
			);
		}
	}
	
	public void GoTo(int pos, bool toMyPosition = false)
	{
		if(pos > finalEntry || pos < initialEntry)
		{
			Clear();
			
			// The position is rounded down to the start of its page. With 20 per page, position 45
			// gives (44/20)*20+1 = 41 and a window of 41..60.
			initialEntry = ((pos-1) / entriesPerPage)*entriesPerPage + 1;
			finalEntry = initialEntry + entriesPerPage - 1;;
			GetRankingRange(BackendRankingPeriodType.global, initialEntry, finalEntry, (bool ok) =>
			                {
			                	if(ok)
								{
									// After a successful load, this call finds pos inside the new
									// window and scrolls to it. A failed load stops here.
									GoTo(pos, toMyPosition);
								}
			                });
		}
		else
		{
			getRanking.Move(pos, toMyPosition);
		}
	}
	
    void GetRankingRange(BackendRankingPeriodType period, int fromPos, int toPos, Action<bool> onFinish = null)
    {
        getRanking.GetRankingRange(period, fromPos, toPos, (bool ok) =>
        {
            if (ok == true)
            {
				// A value of -1 means no count is available, so the window is left as it is.
				int numEntries = getRanking.GetTotalEntries();
                if(numEntries != -1)
				{
					initialEntry = fromPos;
					
					// A short page shrinks the window to what came back. For 41..60 with 13 rows,
					// finalEntry becomes 53.
					if(numEntries < getRanking.numEntries)
					{
						finalEntry = initialEntry + getRanking.GetTotalEntries() - 1;
					}
					else
					{
						finalEntry = toPos;
					}
				}
            }
			
			// The caller is called back whether the load succeeded or failed.
			if(onFinish != null) onFinish(ok);
        });
    }

	void AppendSearchedEntries()
	{
		// Nothing is handed to the grid when no found user had points.
		if(searchedEntries.Count>0)
		{
			getRanking.AppendSearch(searchedEntries);
		}
	}

    /// <summary>
    /// showMessage is false only on the cancel path from the waiting popup. Both paths reset to the
    /// first page, clear the search box and leave search mode.
    /// </summary>
    void UnsuccessfullSearch(bool showMessage = true)
    {
		WaitingPopUpBehaviour.instance.Hide();
		
		if(showMessage==true)
		{
			MessagePopupPredefined.ShowNoUserFound();
		}
        Clear();
        GoFirst();
        searchInput.text = string.Empty;
        searchMode = false;
    }

    #endregion
}
