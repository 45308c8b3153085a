/*
 * A modifier for slots whose scale range is strictly above 1. Each click scales the current slot
 * by StepScale.
 */
using UnityEngine;

public class AvatarSlotModificatorScaleBehaviour : AvatarSlotModificatorBehaviour
{
	public float StepScale = 0.1f;

	public override bool CanIModifyIt(AvatarSlotBehaviour slotBehaviour)
	{
		// A range of exactly 1 is rejected.
		return 1f < slotBehaviour.ScaleRange;
	}

	public void OnClick()
	{
		this.SlotSelector.CurrentSlot.Scale(this.StepScale);
	}
}
