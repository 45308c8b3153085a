/*
 * A modifier for slots with a non-empty palette and a colorable flag equal to 1. A click opens a
 * palette for the current slot's palette and applies the picked color to that slot.
 */
using System;
using UnityEngine;

public class AvatarSlotModificatorColorBehaviour : AvatarSlotModificatorBehaviour
{
	public string GetPalette(BackendGameObjectInfo slotInfo)
	{
		return slotInfo.GetExtraData<string>(AlbeRixGameObjectTypeInfo.slot_palette);
    }

	public bool IsColorable(BackendGameObjectInfo slotInfo)
	{
		return 1 == slotInfo.GetExtraData<long>(AlbeRixGameObjectTypeInfo.slot_colorable);
	}

	public override bool CanIModifyIt(AvatarSlotBehaviour slotBehaviour)
	{
		// The non-short-circuit & means IsColorable is evaluated even when the palette is empty.
		return ( ! String.IsNullOrEmpty(this.GetPalette(slotBehaviour.SlotInfo)) ) & this.IsColorable(slotBehaviour.SlotInfo);
	}

	public void OnClick()
	{
		ColorPaletteBehaviour.Show(
				this.GetPalette(this.SlotSelector.CurrentSlot.SlotInfo),
				new ColorPaletteBehaviour.DealWithColour(DealWithColor));
	}

	public void DealWithColor(Color color)
	{
		this.SlotSelector.CurrentSlot.SetColor(color);
	}
}
