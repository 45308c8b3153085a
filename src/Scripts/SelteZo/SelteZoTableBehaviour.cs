/*
 * Forwards visibility changes from its child components as a single table update event.
 */
using UnityEngine;

public class SelteZoTableBehaviour : MonoBehaviour
{
    public onUpdated OnUpdated;

    public delegate void onUpdated(SelteZoTableBehaviour seltezoTable);

    void Awake()
    {
    }

    void Start()
    {
        // Only children that are present and active at Start are found, so children added later or
        // hidden at that point never get Init or the subscription.
        foreach (SelteZoChildBehaviour child in GetComponentsInChildren<SelteZoChildBehaviour>())
        {
            child.onSelteZoChildUpdated += OnSelteZoChildUpdated;
            child.Init(this);
        }
    }

    private void OnSelteZoChildUpdated(SelteZoChildBehaviour child)
    {
        if (OnUpdated != null)
        {
            OnUpdated(this);
        }
    }
}
