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
        Instance = this;
        childrenBar = transform.FindChild("SelteZo").gameObject;
        if (null == childrenBar)
        {
            throw new ArgumentNullException("SelteZo");
        }
    }
}
