/*
 * Drives the animated show and hide of two item tables and a settings background in a menu panel.
 * Awake checks the inspector references and maps each table to the UIGridPositioned on its own
 * object, and every later lookup goes through that map. When a table's contents change or the
 * settings button reports a new deployment state, OnSelteZoSettingsDeployment tweens the grid and
 * background to positions computed from the grid's children, then asks the grid to reposition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelteZoUIBehaviour : MonoBehaviour
{
	public SelteZoBehaviour seltezo;
	public SelteZoTableBehaviour seltezoGeneral;
	public SelteZoTableBehaviour seltezoSettings;
	public SelteZoButtonSettingsBehaviour seltezoButtonSettings;
	public GameObject backgroundSettingsGO;

	/// <summary>
	/// Holds exactly the two tables registered in Awake; GetGridPositionedFrom rejects any other.
	/// </summary>
	private IDictionary<SelteZoTableBehaviour, UIGridPositioned> torotableToGrid;

	private float seltezoYDeployed;
	private float seltezoYUndeployed;
	/// <summary>
	/// Background Y captured in Awake, used as the expanded position and as the base for the
	/// collapsed offset.
	/// </summary>
	private float defaultBackgroundY;

	private void Awake()
	{
		if(null == seltezo) {
			throw new ArgumentNullException("seltezo");
		}

		if(null == seltezoGeneral) {
			throw new ArgumentNullException("seltezoGeneral");
		}

		if(null == seltezoSettings) {
			throw new ArgumentNullException("seltezoSettings");
		}

		if(null == seltezoButtonSettings) {
			throw new ArgumentNullException("seltezoButtonSettings");
		}

		torotableToGrid = new Dictionary<SelteZoTableBehaviour, UIGridPositioned>();

		// The grid must sit on the table's own object, not on a child; otherwise Awake throws with
		// the object's path.
		UIGridPositioned grid = seltezoGeneral.transform.GetComponent<UIGridPositioned>();
		if(null == grid) {
			throw new ArgumentNullException(string.Format("UIGridPositioned extpected at: {0}", 
				GameObjectUtil.GetBrachPath(seltezoGeneral.gameObject)));
		}
		torotableToGrid[seltezoGeneral] = grid;

		grid = seltezoSettings.transform.GetComponent<UIGridPositioned>();
		if(null == grid) {
			throw new ArgumentNullException(string.Format("UIGridPositioned extpected at: {0}", 
				GameObjectUtil.GetBrachPath(seltezoSettings.gameObject)));
		}
		torotableToGrid[seltezoSettings] = grid;
		// Read once, before any tween moves the background, so it holds the starting position.
		defaultBackgroundY = backgroundSettingsGO.transform.localPosition.y;
	}

	private void Start ()
	{
		seltezoGeneral.OnUpdated +=  OnSeltezoTableUpdated;
		seltezoSettings.OnUpdated +=  OnSeltezoTableUpdated;
		seltezoButtonSettings.OnSelteZoSettingsDeployment += OnSelteZoSettingsDeployment;

		seltezo.onSelteZoBehaviourUpdated += OnSelteZoBehaviourUpdated;
	}

	private void OnDestroy()
	{
		seltezoGeneral.OnUpdated -=  OnSeltezoTableUpdated;
		seltezoSettings.OnUpdated -=  OnSeltezoTableUpdated;
		seltezoButtonSettings.OnSelteZoSettingsDeployment -= OnSelteZoSettingsDeployment;

		seltezo.onSelteZoBehaviourUpdated -= OnSelteZoBehaviourUpdated;
	}

	private void OnSelteZoBehaviourUpdated(SelteZoBehaviour selteZo, bool enabled)
	{
		// Resets the button on every update, whatever the enabled flag says.
		seltezoButtonSettings.ResetPos();
	}

	private void OnSeltezoTableUpdated(SelteZoTableBehaviour seltezoTable)
	{
		UIGridPositioned grid = GetGridPositionedFrom(seltezoTable);
		// Re-applies the current deployment state so positions reflect the table's new set of
		// active children before the grid repositions.
		OnSelteZoSettingsDeployment(seltezoButtonSettings.State, seltezoButtonSettings);
		grid.repositionNow = true;
	}

	private void OnSelteZoSettingsDeployment(SelteZoSettingsDeployment state, SelteZoButtonSettingsBehaviour instance)
	{
		// The expanded grid position is the button's initialPosition; collapsing only lowers Y.
		float xDeployed = instance.initialPosition.x;
		float yDeployed = instance.initialPosition.y;
		float zDeployed = instance.initialPosition.z;

		UIGridPositioned grid = GetGridPositionedFrom (instance.table);
		Transform gridTransform = grid.transform;
		// maxHeight counts all children, active or not, while height below counts only active
		// ones, each as one cellWidth.
		float maxHeight = gridTransform.childCount * grid.cellWidth;
		float height = 0;
		float bgHeight = defaultBackgroundY;
		for(int i=0; gridTransform.childCount > i; i++) {
			Transform child = gridTransform.GetChild(i);
			if(child.gameObject.activeSelf) {
				height += grid.cellWidth;
			}
		}

		// Example: 5 children, 3 active and cellWidth 40 give maxHeight 200 and height 120;
		// collapsed, the grid goes to initial Y minus 200 and the background to its default Y
		// minus 120, while expanded both return to their base positions.
		if(SelteZoSettingsDeployment.Collapsed == state) {
			yDeployed -= maxHeight;
			bgHeight -= height;
		}
		// Both tweens use instance.duration so the background and grid move together.
		TweenPosition.Begin(backgroundSettingsGO, instance.duration, 
		                    new Vector3(backgroundSettingsGO.transform.localPosition.x, bgHeight, backgroundSettingsGO.transform.localPosition.z));
		TweenPosition.Begin(grid.gameObject, instance.duration, 
		                               new Vector3(xDeployed, yDeployed, zDeployed)).onFinished +=  OnSelteZoSettignsDeploymentFinished;
		grid.repositionNow = true;
	}

	private void OnSelteZoSettignsDeploymentFinished(UITweener tween)
	{
		// Unsubscribes itself, so the handler added on each deployment is dropped once its tween
		// ends.
		tween.onFinished -= OnSelteZoSettignsDeploymentFinished;
	}

	private UIGridPositioned GetGridPositionedFrom(SelteZoTableBehaviour seltezoTable)
	{
		if(null == seltezoTable) {
			throw new ArgumentNullException("seltezoTable");
		}

		// A null result means the table was not registered in Awake, which throws with the table's
		// path.
		UIGridPositioned grid = SecureDictionaryAccesor.Get<UIGridPositioned>(torotableToGrid, seltezoTable);
		if(null == grid) {
			throw new ArgumentNullException(string.Format("Unknown SelteZo Table at: {0}", 
				GameObjectUtil.GetBrachPath(seltezoTable.gameObject)));
		}
		return grid;
	}
}
