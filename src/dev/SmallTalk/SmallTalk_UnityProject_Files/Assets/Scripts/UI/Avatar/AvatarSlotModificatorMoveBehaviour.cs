/*
 * A modifier for slots whose vertical position range is nonzero. Each click moves the current slot
 * by StepMove.
 */
using UnityEngine;

public class AvatarSlotModificatorMoveBehaviour : AvatarSlotModificatorBehaviour
{
	public Vector2 StepMove = new Vector2(0.1f, 0.1f);

	public override bool CanIModifyIt(AvatarSlotBehaviour slotBehaviour)
	{
		return ! (0 == slotBehaviour.PositionYRange);
	}

	public void OnClick()
	{
		this.SlotSelector.CurrentSlot.Move(StepMove);
	}
}
