/*
 * A modifier that accepts no slot, so its button is disabled whenever the selection changes.
 */
using UnityEngine;

public class AvatarSlotModificatorLargerBehaviour : AvatarSlotModificatorBehaviour
{
	public override bool CanIModifyIt(AvatarSlotBehaviour slotBehaviour)
	{
		return false;
	}
}
