/*
 * Tracks whether a settings table is deployed and reports each change to one delegate, leaving any
 * movement to its subscribers. Awake requires the table reference and records the table's local
 * position so ResetPos can put it back. Start then sets the state to undeployed without notifying
 * anyone. Toggle, the State setter and ResetPos all go through SetDeployment, which calls the
 * delegate only when the value changes, unless forced.
 */
using System;

using Beetle.Config;
using Beetle.MenuController;
using Beetle.Util.Serialization;

using UnityEngine;

public class SelteZoButtonSettingsBehaviour : MonoBehaviour
{
    public onSelteZoSettingsDeployment OnSelteZoSettingsDeployment;
    public SelteZoTableBehaviour table;
    private SelteZoSettingsDeployment state;
    public float duration = 1;

	public Vector3 initialPosition { get; private set; }

    public SelteZoSettingsDeployment State
    {
        get
        {
            return state;
        }
        set
        {
            SetDeployment(value);
        }
    }

    public delegate void onSelteZoSettingsDeployment(SelteZoSettingsDeployment state, SelteZoButtonSettingsBehaviour instance);

    void Awake()
    {
        if (null == table)
        {
            throw new ArgumentNullException("table");
        }


		initialPosition = table.transform.localPosition;
	}

    void Start()
    {
        state = SelteZoSettingsDeployment.undeployed;
    }

    public void Toggle()
    {
        SetDeployment(state == SelteZoSettingsDeployment.undeployed ? SelteZoSettingsDeployment.deployed : SelteZoSettingsDeployment.undeployed);
    }

	public void ResetPos() {
		table.transform.localPosition = initialPosition;
		// Forcing makes listeners receive undeployed even when the state already is undeployed, so
		// they can resync with the restored position.
		SetDeployment(SelteZoSettingsDeployment.undeployed, true);
	}

    public void SetDeployment(SelteZoSettingsDeployment value, bool force = false)
    {
        lock (this)
        {
            if (force || value != state)
            {
                state = value;
                if (OnSelteZoSettingsDeployment != null)
                {
                    OnSelteZoSettingsDeployment(state, this);
                }
            }
        }
    }
}
