/*
 * Base for buttons that change the selected avatar slot. Each subclass decides through
 * CanIModifyIt which slots it applies to, and the base enables or disables its button whenever the
 * selector's current slot changes. Awake subscribes to the selector's event and OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using System;

public abstract class AvatarSlotModificatorBehaviour : MonoBehaviour
{
	public GameObject ButtonCollider;
	public AvatarSlotSelectorBehaviour SlotSelector;
	
	public abstract bool CanIModifyIt(AvatarSlotBehaviour slotBehaviour);

	public void OnSelectedSlotUpdated(AvatarSlotSelectorBehaviour slotSelecor, AvatarSlotBehaviour slotPrevious)
	{
		AvatarSlotBehaviour slotCurrent = slotSelecor.CurrentSlot;
		// A null current slot disables the button without calling CanIModifyIt.
		bool modificable = (null != slotCurrent) && this.CanIModifyIt(slotCurrent);
		this.ButtonCollider.GetComponent<UIButton>().isEnabled = modificable;
    }

	void Awake()
	{
		if (null == this.ButtonCollider)
		{
			throw new System.ArgumentNullException("ButtonCollider");
		}

		if (null == this.SlotSelector)
		{
			throw new System.ArgumentNullException("SlotSelector");
		}

		this.SlotSelector.onSelectedSlotUpdated += this.OnSelectedSlotUpdated;
	}

	void OnDestroy()
	{
		this.SlotSelector.onSelectedSlotUpdated -= this.OnSelectedSlotUpdated;
	}
}
