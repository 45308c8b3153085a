/*
 * Shows one price filter in the filter grid as a checkbox whose label and backgrounds follow its
 * price. InstantiateNew loads the FilterOption prefab, and Init joins the checkbox to a radio
 * group under the parent and subscribes both the rooms grid and this option to its state changes.
 * The price is set last, after the item has been parented.
 */
using UnityEngine;
using System;
using CyteTecGUI.Localization;

public class FilterOptionBehaviour : MonoBehaviour 
{
	public UICheckbox checkbox;
	public UILocalize nameLocalize;
	public GameObject backgroundOff;
	public GameObject backgroundOn;

	private int mPrice;

	private void Awake()
	{
		if (checkbox == null)
		{
			checkbox = GetComponent<UICheckbox>();

			if (checkbox == null)
			{
				throw new ArgumentNullException("checkbox");
			}
		}

		if (nameLocalize == null)
		{
			nameLocalize = transform.Find("Label").GetComponent<UILocalize>();
			
			if (nameLocalize == null)
			{
				throw new ArgumentNullException("nameLocalize");
			}
		}
	}

	public int Price
	{
		get
		{ 
			return mPrice;
		}
		private set
		{
			mPrice = value;

			string message = string.Empty;

			// A positive price puts the price into the label text; zero or less shows the
			// all-tables text.
			if (mPrice > 0)
			{
				message = "filter_tables";
				backgroundOn.SetActive(false);
				backgroundOff.SetActive(true);
			}
			else
			{
				message = "all_tables";
				backgroundOn.SetActive(true);
				backgroundOff.SetActive(false);
			}

			nameLocalize.key = message;
			nameLocalize.parameters = new string[] { mPrice.ToString()};
		}
	}

	public static bool InstantiateNew(int price, Transform parent, RoomsGridBehaviour roomsGridBehaviour)
	{
		bool returnValue = false;
		GameObject filterOptionObj = Instantiate(Resources.Load("FilterOption")) as GameObject;
		
		if (filterOptionObj != null)
		{
			returnValue = true;
			FilterOptionBehaviour filterOption = filterOptionObj.GetComponent<FilterOptionBehaviour>();		
			filterOption.Init(price, parent, roomsGridBehaviour);
		}
		
		return returnValue;
	}
	
	private void Init(int price, Transform parent, RoomsGridBehaviour roomsGridBehaviour)
	{
		// Checkboxes that share this root form one radio group, so picking one option unchecks the
		// others.
		checkbox.radioButtonRoot = parent;
		// The rooms grid is subscribed first and reads UICheckbox.current to find out which option
		// changed.
		checkbox.onStateChange += roomsGridBehaviour.OnFilterChange;
		checkbox.onStateChange += this.OnFilterChange;
		this.transform.parent = parent;
		this.transform.localPosition = Vector3.zero;
		this.transform.localRotation = Quaternion.identity;
		this.transform.localScale = Vector3.one;

		Price = price;
	}

	public void OnFilterChange(bool active)
	{
		if (active)
		{
			backgroundOn.SetActive(true);
			backgroundOff.SetActive(false);
		}
		else
		{
			backgroundOn.SetActive(false);
			backgroundOff.SetActive(true);
		}
	}
}
