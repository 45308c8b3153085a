/*
 * Splits a sequence of shop items into fixed-size pages and shows one page at a time in an NGUI
 * table. Show rebuilds the page map and opens page 0. ToPageNext and ToPagePrevious step through
 * the pages, and GoToPage clamps the index and rebuilds the table's children only when the page
 * changes. Each item row is made draggable against the shared panel.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AvatarShopGridBehaviour : MonoBehaviour 
{
	public MannequinReferenceBehaviour Mannequin;
	public int ComplementsPerPage;
	public UITable Table;
	public UIDragPanelContents Draggable;
	
	private Dictionary<int, IEnumerable<BackendGameObjectInfo>> pageToComplements;
	private int pageCurrent;
	
	private void Awake()
	{
		this.pageToComplements	= new Dictionary<int, IEnumerable<BackendGameObjectInfo>>();
		// -1 means no page is shown, so the first GoToPage(0) always rebuilds.
		this.pageCurrent		= -1;
		if (null == Table)
		{
			throw new NullReferenceException("Table");
		}
		if (null == Mannequin)
		{
			throw new NullReferenceException("Mannequin");
		}
	}
	
	public int Show(IEnumerable<BackendGameObjectInfo> complements)
	{
		this.pageCurrent		= -1;
		int pages				= 0;
		lock(pageToComplements)
		{
			this.pageToComplements.Clear();
			// Starting at int.MaxValue forces a new page before the first item. A page opens only
			// when another item exists, or when no page exists yet: 5 items at 2 per page give
			// pages {1,2},{3,4},{5} and return 3, 4 items give 2 pages, and an empty sequence
			// gives one empty page and returns 1.
			int complementCounter = int.MaxValue;
			using (IEnumerator<BackendGameObjectInfo> complementEnumerator = complements.GetEnumerator())
			{
				ICollection<BackendGameObjectInfo> pageComplements = null;
				while (true)
				{
					bool hasNext = complementEnumerator.MoveNext();
					if (complementCounter >= this.ComplementsPerPage && (hasNext || 0 == pages))
					{
						pageComplements							= new LinkedList<BackendGameObjectInfo>();
						pageToComplements[pages]				= pageComplements;
						complementCounter						= 0;
						pages++;
					}
					if (!hasNext)
					{
						break;
					}
					pageComplements.Add(complementEnumerator.Current);
					complementCounter++;
				}
			}
			GoToPage(0);
		}
		return pages;
	}
	
	public void ToPageNext()
	{
		GoToPage(this.pageCurrent+1);
	}
	public void ToPagePrevious()
	{
		GoToPage(this.pageCurrent-1);
	}
	
	private void GoToPage(int pageIndex)
	{
		if (0 > pageIndex)
		{
			pageIndex = 0;
		}
		// Clamps to the last page. Before any Show the map is empty, so the index becomes -1,
		// matches pageCurrent, and nothing is drawn.
		if (pageToComplements.Count <= pageIndex)
		{
			pageIndex = pageToComplements.Count - 1;
		}
		if (this.pageCurrent != pageIndex)
		{
			if (this.pageToComplements.Count > pageIndex)
			{
				this.pageCurrent = pageIndex;
				this.ClearComplementsGameObjects();
				foreach(BackendGameObjectInfo complement in this.pageToComplements[pageIndex])
				{
					this.AddComplement(complement);
				}
				this.Table.repositionNow = true;
			}
		}
	}
	
	private void ClearComplementsGameObjects()
	{
		lock(Table)
		{
			// Each child is detached and destroyed immediately, so childCount falls on every pass
			// and the loop ends.
			while (0 < Table.transform.childCount)
			{
				Transform child = Table.transform.GetChild(0);
				child.parent = null;
				DestroyImmediate(child.gameObject);
			}
		}
	}

	private void AddComplement(BackendGameObjectInfo complement)
	{
		// Null entries are logged and skipped, so a page may show fewer items than
		// ComplementsPerPage.
		if (null == complement)
		{
			Logging.LogWarning(string.Empty, new ArgumentNullException("complement"));
		}
		else
		{
			AvatarShopItemBehaviour item = AvatarShopItemBehaviour.NewInstance(complement, this.Mannequin, Table.transform);
			
			// Gives each item the shared draggable panel, so dragging on an item scrolls the grid.
			UIDragPanelContents draggableItem = item.gameObject.AddComponent<UIDragPanelContents>();
			draggableItem.draggablePanel = this.Draggable.draggablePanel;
		}
	}
}
