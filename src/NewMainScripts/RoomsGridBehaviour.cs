/*
 * Lists game rooms from the server in a scrollable grid, filtered by the price chosen in the
 * filter options. Rooms are refreshed when the client enters the Lobby room, at Start if it is
 * already there, and when a different price filter becomes active. Each refresh empties the grid,
 * searches for game rooms, adding a price match when a price is set, and builds one room item per
 * result before repositioning the grid and resetting the scroll. A lost connection empties the
 * grid.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Match;
using Sfs2X.Entities;

public class RoomsGridBehaviour : MonoBehaviour 
{
    private UIGrid roomsGrid;
    private UIDraggablePanel roomsClippedPanel;
    private SFS sfsClient;
    /// <summary>
    /// Starts at -1 so the first filter that becomes active, even the zero-priced one, differs and
    /// triggers a refresh.
    /// </summary>
    private int mCurrentPrice = -1;

    private void Awake()
    {
        if (roomsGrid == null)
        {
            roomsGrid = GetComponent<UIGrid>();

            if (roomsGrid == null)
            {
                throw new ArgumentNullException("roomsGrid");
            }
        }

        if (roomsClippedPanel == null)
        {
            roomsClippedPanel = GetComponentInParent<UIDraggablePanel>();

            if (roomsClippedPanel == null)
            {
                throw new ArgumentNullException("roomsClippedPanel");
            }
        }
    }

    private void Start()
    {
        if (SfsClient != null)
        {
            SfsClient.onEnteredRoom += OnEnteredRoom;
			sfsClient.onConnectionLost += OnConnectionLost;
            if (SfsClient.room != null && SfsClient.room.Name == "Lobby") RefreshRooms();
        }
    }

    void OnDestroy()
    {
        if (SfsClient != null)
        {
            SfsClient.onEnteredRoom -= OnEnteredRoom;
			sfsClient.onConnectionLost -= OnConnectionLost;
        }
    }

    public void OnFilterChange(bool active)
    {
        // Events for the option being unchecked are ignored; only the newly active option acts.
        if (active)
        {
            FilterOptionBehaviour filterOption = UICheckbox.current.GetComponent<FilterOptionBehaviour>();

            if (filterOption != null && mCurrentPrice != filterOption.Price)
            {
                mCurrentPrice = filterOption.Price;
                RefreshRooms();
            }
        }
    }
   
    private void ClearRooms()
    {
        foreach (Transform room in this.transform)
        {
            Destroy(room.gameObject);
        }
    }

    private void AddRoom(Room room)
    {
        RoomItemBehaviour.InstantiateNew(room, transform);
    }

    private void AddRooms(List<Room> rooms)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            AddRoom(rooms[i]);
        }

        // Repositions once all items are added, then resets the scroll to the start.
        roomsGrid.Reposition();
        roomsClippedPanel.ResetPosition();
    }

    private void RefreshRooms() 
    {
        roomsClippedPanel.ResetPosition();

        ClearRooms();
        
        MatchExpression exp = new MatchExpression(RoomProperties.IS_GAME, BoolMatch.EQUALS, true);

        // A price of zero means no price clause; for example 100 adds price equals 100 alongside
        // the game-room condition.
        if (mCurrentPrice > 0)
        {
            exp.And("price", NumberMatch.EQUALS, mCurrentPrice);
        }

        SfsClient.FindRooms(delegate(List<Room> rooms){

            AddRooms(rooms);

        }, exp);
    }

    #region Events
    private void OnEnteredRoom(object sender, SFSArgs a)
    {
        Room joinedRoom = a.args["room"] as Room;

        if (joinedRoom.Name == "Lobby")
        {
            RefreshRooms();
        }
    }
	private void OnConnectionLost(object sender, SFSArgs e)
	{
		ClearRooms();
	}
    #endregion
    
    #region Utils
    private SFS SfsClient
    {
        get
        {
			
            if (sfsClient == null && PerpetuousObjectBehaviour.Instance != null)
            {

                sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();

            }

            return sfsClient;
        }
    }
    #endregion
}
