/*
 * Adds ranking rows for point totals under a grid, scrolls the draggable panel to a given position
 * or to the signed-in player's row, and requests rank ranges from the backend. Rows are read back
 * from their "Position/Label" and "Nick" labels, so Move only works on rows that are already
 * built. When the player's row is not on the loaded page, Move asks the RankingBehaviour singleton
 * for the next page, either at once or after the current load ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class GetPointsRanking : GetRanking {
		
	protected override void GetSceneReferences()
	{
		mGrid = gameObject.GetComponent<UIGrid>();
		mDraggablePanel = transform.parent.GetComponent<UIDraggablePanel>();
	}
	
	protected override void RegisterEventListeners()
	{
		mDraggablePanel.onDragFinished+=OnFinished;	
	}
	
	protected override void AddUser(int userId, int pos, int points)
	{
			AddUserIdLoading(userId);
		
			GameObject newEntry = RankingUserBehaviour.NewInstance(userId, pos, points, OnUserLoadFinished);
		
			newEntry.transform.parent = this.transform;
			newEntry.transform.localPosition = Vector3.zero;
			newEntry.transform.localRotation = Quaternion.identity;
			newEntry.transform.localScale = Vector3.one;
			// The position is zero-padded to 11 digits, so 42 becomes "Entry00000000042", and
			// sorting the names as text gives the same order as the positions.
			newEntry.transform.name=string.Format("Entry{0:00000000000}", pos);
	}

	protected override void AddUser(UserInfo user, int pos, int points)
	{
		AddUserIdLoading(user.userId);
		
		GameObject newEntry = RankingUserBehaviour.NewInstance(user, pos, points, OnUserLoadFinished);
		
		newEntry.transform.parent = this.transform;
		newEntry.transform.localPosition = Vector3.zero;
		newEntry.transform.localRotation = Quaternion.identity;
		newEntry.transform.localScale = Vector3.one;
		newEntry.transform.name=string.Format("Entry{0:00000000000}", pos);
	}
	
	public override void Move (int pos, bool toMyPosition = false)
	{
		float cellHeight = mGrid.cellHeight;
		bool myPosNotFound = false;
		for(int i = 0; i < transform.GetChildCount(); ++i)
		{
			int currentPos = int.Parse(transform.GetChild(i).Find("Position/Label").GetComponent<UILabel>().text);
			string currentNick = transform.GetChild(i).Find("Nick").GetComponent<UILabel>().text;
			// && binds tighter than ||, so this matches the row for pos in normal mode, or the row
			// whose nick equals the account user name when toMyPosition is set.
			if(pos == currentPos && !toMyPosition || (toMyPosition && PerpetuousObjectBehaviour.Instance.Account.UserName.Equals(currentNick)))
			{
				Transform t = transform.GetChild(i);
				float mclipPanelHeight = t.parent.parent.GetComponent<UIPanel>().clipRange.w;
				// Column 3 of the world-to-local matrix is its translation, so its y is the
				// panel's current vertical offset.
				Vector4 dragPanelPos = transform.parent.worldToLocalMatrix.GetColumn(3);
				Vector4 selectedChildPos = t.transform.localPosition;
				float newPosY = dragPanelPos.y - selectedChildPos.y;
				// The offset depends on where the row sits. With cellHeight 100 and clip height
				// 600, the first row gets 300 - 100 = 200 added so it stays at the top. The last
				// row has 300 subtracted. Any other row has 50 subtracted.
				if(i == 0)
				{
					newPosY += mclipPanelHeight/2.0f - cellHeight;
				}
				else if(i + 1 == transform.GetChildCount())
				{
					newPosY -= mclipPanelHeight/2.0f;
				}
				else
				{
					newPosY -= cellHeight /2.0f;
				}		
				
				Vector3 newMove = new Vector3(0.0f, newPosY, 0.0f);
				
				transform.parent.GetComponent<UIDraggablePanel>().MoveRelative(newMove);
				myPosNotFound = false;
				break;
			}
			else
			{
				// This is set on every row that does not match and cleared only when a match is
				// found, so it stays true after the loop only if the player's row is missing. With
				// no rows at all it stays false.
				if(toMyPosition)
				{
					myPosNotFound = true;
				}
			}			
		}
		if(myPosNotFound)
		{
			if(Loading == false)
			{
				RankingBehaviour.Instance.GoTo(RankingBehaviour.Instance.FinalEntry+1, toMyPosition);
			}
			else
			{
				// A load is already running, so the request for the next page is stored and runs
				// when that load reports it has finished.
				onLoadingFinished = () => {RankingBehaviour.Instance.GoTo(RankingBehaviour.Instance.FinalEntry+1, toMyPosition);};
			}
		}
	}
	
	public override void GetRankingRange(BackendRankingPeriodType period, int fromPos, int toPos, System.Action<bool> laterCallback = null)
	{
		// A backend request is sent only when UpdateLoading allows a new load. Otherwise the
		// caller gets false at once.
		bool canRequestLoad = UpdateLoading();
		
        if (canRequestLoad == true)
        {	
			BackendMethods3.GetRanking(AlbeRixConfig.ProgIdPoints, AlbeRixConfig.Community, AlbeRixConfig.GameName, toPos, fromPos, ((int)period).ToString(), (bool b_ok, BackendResponse result)=>
			{
				bool ok = result.Result;
				if(ok == true)
				{
					// The response lists rows under the period's name. The caller's callback runs
					// only after Append has finished adding them.
					Append((List<object>) result.Response[period.ToString()], () => {
						if(laterCallback != null) laterCallback(ok);
					});
				}
				else{
					// On failure the loading flag is cleared before failure is reported to the
					// caller.
					mLoading = false;
					laterCallback(ok);
				}
				
			});
			
			fullLoaded = true;
		}
    	else
    	{
			if(laterCallback!=null) laterCallback(false);
		}
	}
}
