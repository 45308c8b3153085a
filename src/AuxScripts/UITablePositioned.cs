using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The NGUI table (UITable) as the maker's layouts use it: it also hands out the children it lays out.
/// </summary>
[AddComponentMenu("NGUI/Interaction/TablePositioned")]
public class UITablePositioned : UITable
{
	public List<Transform> children
	{
		get
		{
			List<Transform> list = new List<Transform>();
			for (int i = 0; i < transform.childCount; ++i)
			{
				Transform t = transform.GetChild(i);
				if (!hideInactive || NGUITools.GetActive(t.gameObject)) list.Add(t);
			}
			if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
			return list;
		}
	}
}
