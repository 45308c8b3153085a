/*
 * Sets itself as the static Instance on wake and requires a direct child named "SelteZo", throwing
 * when that child is missing.
 */
using System;

using UnityEngine;

public class SelteZoBehaviour : MonoBehaviour
{
    public OnSelteZoBehaviourUpdated onSelteZoBehaviourUpdated;

    public delegate void OnSelteZoBehaviourUpdated(SelteZoBehaviour selteZo, bool enabled);

    public static SelteZoBehaviour Instance {
        get; private set;
    }

    private GameObject childrenBar;

    void Awake()
    {
        // Each Awake overwrites Instance, so the most recently woken copy wins.
        Instance = this;
        Transform childrenBarTransform = transform.FindChild("SelteZo");
        childrenBar = (null != childrenBarTransform) ? childrenBarTransform.gameObject : null;
        if (null == childrenBar)
        {
            throw new ArgumentNullException("SelteZo");
        }
    }
}
