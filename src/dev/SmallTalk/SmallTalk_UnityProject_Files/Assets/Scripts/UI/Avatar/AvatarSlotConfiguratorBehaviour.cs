/*
 * Narrows a set of avatar slots to those that at least one modifier component on this object or
 * its active children can act on, then passes that subset to the slot selector. Awake must run
 * before Init, because Init iterates the modifiers that Awake collects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarSlotConfiguratorBehaviour : MonoBehaviour
{
	public AvatarSlotSelectorBehaviour SlotSelector;

	public IEnumerable<AvatarSlotModificatorBehaviour> Modificators;

	#region MonoBehaviour

	private void Awake()
	{
		ICollection<AvatarSlotModificatorBehaviour> modificators = new LinkedList<AvatarSlotModificatorBehaviour>();

		if (null == SlotSelector)
		{
			throw new ArgumentNullException("SlotSelector");
		}

		foreach(AvatarSlotModificatorBehaviour modificator in this.transform.GetComponentsInChildren<AvatarSlotModificatorBehaviour>())
		{
			modificators.Add(modificator);
		}
		this.Modificators = modificators;
	}

	#endregion

	public void Init(IEnumerable<AvatarSlotBehaviour> slotsConfigurable)
	{
		ICollection<AvatarSlotBehaviour> slotsModifiable = new LinkedList<AvatarSlotBehaviour>();

		using(IEnumerator<AvatarSlotBehaviour> next = slotsConfigurable.GetEnumerator())
		{
			while(next.MoveNext())
			{
				bool modificable = false;
				using(IEnumerator<AvatarSlotModificatorBehaviour> modificator = this.Modificators.GetEnumerator())
				{
					// The loop stops at the first modifier that accepts the slot, so each slot is
					// added at most once even when several modifiers accept it.
					while((!modificable) && modificator.MoveNext())
					{
						modificable = modificator.Current.CanIModifyIt(next.Current);
					}
				}
				if (modificable)
				{
					slotsModifiable.Add(next.Current);
				}
			}
		}

		SlotSelector.Init(slotsModifiable);
	}
}
