/*
 * Fills a grid with price filter options once game info has loaded: first a zero-priced entry,
 * then one entry per integer in a comma-separated config value. Each option is given the sibling
 * rooms grid, so selecting it can refilter the room list. Start subscribes to game info state
 * changes and also calls the handler once itself, so the options are built at once if the data is
 * already loaded. The handler unsubscribes after the first load, so the list is built only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FilterGridBehaviour : MonoBehaviour 
{
	public UIGrid filterGrid;
	public RoomsGridBehaviour roomsGridBehaviour;

	private void Awake()
	{
		if (filterGrid == null)
		{
			filterGrid = GetComponent<UIGrid>();
			
			if (filterGrid == null)
			{
				throw new ArgumentNullException("filterGrid");
			}
		}

		if (roomsGridBehaviour == null)
		{
			// Falls back to the rooms grid under the parent's clipped panel; each created option
			// notifies it on selection.
			roomsGridBehaviour = transform.parent.Find("RoomsGridClippedPanel/RoomsGrid").GetComponent<RoomsGridBehaviour>();
			
			if (roomsGridBehaviour == null)
			{
				throw new ArgumentNullException("roomsGridBehaviour");
			}
		}
	}
	private void Start()
	{
		PerpetuousObjectBehaviour.Instance.GameInfo.onGameInfoStateUpdated += OnGameInfoStateUpdated;
		OnGameInfoStateUpdated(PerpetuousObjectBehaviour.Instance.GameInfo, GameInfoBehaviour.GameInfoState.None);
	}

	private void ClearFilterOptions()
	{
		foreach (Transform filterOption in this.transform)
		{
			Destroy(filterOption.gameObject);
		}
	}

	private void AddFilterOption(int price = 0)
	{
		FilterOptionBehaviour.InstantiateNew(price, transform, roomsGridBehaviour);
	}

	private void AddFilterOptions()
	{
		AddFilterOption(0);

		BackendGameObjectInfo priceList = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[GameInfoConsts.PROGID_FILTER_TABLE_PRICES];

		if (priceList != null)
		{
			Dictionary<string, object> gameInfo = priceList["info"] as Dictionary<string, object>;

			if (gameInfo != null)
			{
				string priceString = gameInfo["config"] as string;

				if (!string.IsNullOrEmpty(priceString))
				{
					// For example a config of "100,abc,500" yields options 100 and 500, and
					// entries that fail to parse are skipped.
					List<string> values = new List<string>(priceString.Split(','));

					for(int i = 0; i < values.Count; i++)
					{
						int value;

						if(Int32.TryParse(values[i], out value))
						{
							AddFilterOption(value);
						}

					}

					filterGrid.Reposition();
				}
			}
		}
	}

	public void OnGameInfoStateUpdated(GameInfoBehaviour instance, GameInfoBehaviour.GameInfoState stateBefore)
	{
		if (instance.state == GameInfoBehaviour.GameInfoState.Loaded || instance.state == GameInfoBehaviour.GameInfoState.LoadedRemote)
		{
			PerpetuousObjectBehaviour.Instance.GameInfo.onGameInfoStateUpdated -= OnGameInfoStateUpdated;

			ClearFilterOptions();
			AddFilterOptions();			
		}
	}
}
