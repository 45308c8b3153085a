/*
 * Abstract base for shop tab components that each fill the complements grid when their tab is
 * selected.
 */
using UnityEngine;

public abstract class AvatarShopITabsCheck : MonoBehaviour {
	public abstract void GoToGrid();
}
