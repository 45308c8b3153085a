/*
 * Lays out this object's children on a grid in local space, in child order or sorted by name, then
 * updates the scrollbars of any UIDraggablePanel above it. Reposition called before Start only
 * sets repositionNow; Start marks the grid started and lays it out, and Update then runs the
 * pending request. Each line advances by cellWidth and, once maxPerLine items are placed, the next
 * line begins one cellHeight lower.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/GridPositioned")]
[ExecuteInEditMode]
public class UIGridPositioned : MonoBehaviour
{
	public enum Sorted
	{
		None,
		Down,
		Up
	}

	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	bool mStarted = false;
	
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float margin;

	public bool repositionNow      = false;
	public Sorted sorted = Sorted.None;
	public bool inverseArrangement = false;

	void  Start ()
	{
		mStarted = true;
		Reposition();
	}

	void  Update ()
	{
		if (repositionNow) 
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// Culture-aware name comparison; SortByNameUp negates it for reverse order.
	/// </summary>
	static private int  SortByNameDown(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name);
	}

	static private int  SortByNameUp(Transform a, Transform b)
	{
		return -1 * SortByNameDown(a, b);
	}

	/// <summary>
	/// Recalculate the position of all elements within the grid, sorting them alphabetically if necessary.
	/// </summary>

	public void  Reposition ()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}
		
		List<Transform> ts = new List<Transform>();

		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if(t)
			{
				if(!hideInactive || NGUITools.GetActive(t.gameObject))
				{
					ts.Add(t);
				}
			}

		}

		switch (sorted)
		{
			case Sorted.Down:
			{
                // inverseArrangement swaps the sort direction, since items are also laid out
                // toward negative x.
                if (inverseArrangement)
                {
                    ts.Sort(SortByNameUp);
                }
                else
                {
                    ts.Sort(SortByNameDown);
                }

                break;
			}
				
			case Sorted.Up:
			{
				if (inverseArrangement)
                {
                    ts.Sort(SortByNameDown);
                }
                else
                {
                    ts.Sort(SortByNameUp);
                }
				break;
			}
				
			default: break;
		}

		// With margin 10, cellWidth 200 and inverse set, items land at x = -10, -210, -410.
		int inverse = inverseArrangement ? -1 : 1;
        Vector3 pos = new Vector3(inverse * margin, 0f, 0f);
		int index = 0;

		for (int i = 0,  c = ts.Count; i < c; ++i)
		{
			Transform t = ts[i];
			
			if(!NGUITools.GetActive(t.gameObject) && hideInactive) continue;

			float depth = t.localPosition.z;

			// Vertical swaps the axes: the step along a line lands on y, so a line grows in +y by
			// cellWidth and each new line shifts x by -cellHeight.
			float posRow = ((int)arrangement == (int)Arrangement.Horizontal) ? pos.x : pos.y;
			float posCol = ((int)arrangement == (int)Arrangement.Horizontal) ? pos.y : pos.x;

			t.localPosition = new Vector3(posRow,posCol ,depth);
			
			pos.x += inverse * cellWidth;

			// maxPerLine of 0 or less gives one unbounded line; with 3, the fourth item returns to
			// the margin one cellHeight down.
			if(++index >= maxPerLine && maxPerLine > 0) {
				index = 0;
				pos.Set(inverse * margin, pos.y - cellHeight, pos.z);
			}
		}
		
		// Ugly code, but there is no convenient way to do this right now.
		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.UpdateScrollbars(true);
	}
}
