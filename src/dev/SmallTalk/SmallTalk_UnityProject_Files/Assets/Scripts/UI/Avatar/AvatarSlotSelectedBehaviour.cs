/*
 * Shows the localized name of the selected slot in a label and clears the label when nothing is
 * selected. Awake checks both references, and Start subscribes to the selector's event.
 */
using System;
using UnityEngine;

public class AvatarSlotSelectedBehaviour : MonoBehaviour
{
	public AvatarSlotSelectorBehaviour SlotSelector;
	public UILabel Output;

	#region MonoBehaviour

	private void Awake()
	{
		if (null == this.SlotSelector) 
		{
			throw new System.ArgumentNullException("SlotSelector");
		}

		if (null == this.Output) 
		{
			throw new System.ArgumentNullException("Output");
		}
	}

	private void Start()
	{
		this.SlotSelector.onSelectedSlotUpdated += this.OnSelectedSlotUpdated;
		// Refreshes the label once at start so it is correct before any selection change. The
		// handler ignores the previous slot, so null is passed.
		this.OnSelectedSlotUpdated(this.SlotSelector, null);
	}

	private void OnDestroy()
	{
		this.SlotSelector.onSelectedSlotUpdated -= this.OnSelectedSlotUpdated;
	}

	#endregion

	#region SlotModificator

	private void OnSelectedSlotUpdated(AvatarSlotSelectorBehaviour slotSelector, AvatarSlotBehaviour slotPrevious)
	{
		this.Output.text = (null != slotSelector.CurrentSlot) ?
									CyteTec.Localization.Localization.LocalizeMod(slotSelector.CurrentSlot.Slot, 1, null)
								:	string.Empty;
	}

	#endregion
}
