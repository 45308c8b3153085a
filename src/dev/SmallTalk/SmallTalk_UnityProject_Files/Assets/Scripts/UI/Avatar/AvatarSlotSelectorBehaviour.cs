/*
 * Holds an ordered list of slots and a current index. It lets the UI step forward or backward
 * through the list cyclically and raises onSelectedSlotUpdated each time a slot is selected. Init
 * replaces the list and selects the first entry. Awake must run before the other methods because
 * it creates the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarSlotSelectorBehaviour: MonoBehaviour
{
	#region Definitions

	public delegate void OnSelectedSlotUpdated(AvatarSlotSelectorBehaviour slotSelecor, AvatarSlotBehaviour slotPrevious);

	#endregion

	#region Properties

	public AvatarSlotBehaviour CurrentSlot { get; private set; }

	#endregion

	#region Fields

	private List<AvatarSlotBehaviour> slots;
	/// <summary>
	/// -1 means no slot has been selected since the last Init.
	/// </summary>
	private int currentIndex;

	public OnSelectedSlotUpdated onSelectedSlotUpdated;

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		CurrentSlot = null;
		slots = new List<AvatarSlotBehaviour>();
		currentIndex = -1;
	}

	#endregion

	#region Public methods

	public void Init(IEnumerable<AvatarSlotBehaviour> slotsConfigurable)
	{
		lock(slots)
		{
			slots.Clear();
			currentIndex = -1;

			using(IEnumerator<AvatarSlotBehaviour> next = slotsConfigurable.GetEnumerator())
			{
				while(next.MoveNext())
				{
					slots.Add(next.Current);
				}

				// With no slots, GoTo(0) clamps the index to -1, so nothing is selected and no
				// event fires.
				this.GoTo(0);
			}
		}
	}

	public void GoToNext()
	{
		if (0 < slots.Count)
		{
			// With 3 slots at index 2, the next index is (2+1)%3 = 0.
			this.GoTo((currentIndex + 1) % slots.Count);
		}
	}

	public void GoToPrevious()
	{
		if (0 < slots.Count)
		{
			// Adding Count keeps the operand non-negative. With 3 slots at index 0, the result is
			// (0+3-1)%3 = 2.
			this.GoTo((currentIndex + slots.Count - 1) % slots.Count);
		}
	}

	#endregion

	#region Locals

	private void GoTo(int index)
	{
		lock(slots)
		{
			// The previous slot is captured before the update so that handlers receive it.
			AvatarSlotBehaviour slotBefore = CurrentSlot;

			if (0 > index)
			{
				index = 0;
			}

			if (slots.Count <= index) 
			{
				index = slots.Count - 1;
			}

			// After clamping, this test fails only when the list is empty.
			if (0 <= index && slots.Count > index)
			{
				this.currentIndex = index;
				this.CurrentSlot = slots[index];

				// The event also fires when the index is unchanged, for example when there is only
				// a single slot.
				if (null != this.onSelectedSlotUpdated)
				{
					onSelectedSlotUpdated(this, slotBefore);
				}
			}
		}
	}

	#endregion
}
