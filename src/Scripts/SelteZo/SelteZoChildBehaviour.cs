/*
 * Lets a table's child show or hide its own game object and notify one delegate, only when the
 * active flag really changes. The table calls Init to record itself as owner.
 */
using UnityEngine;

public class SelteZoChildBehaviour : MonoBehaviour
{
    public OnSelteZoChildUpdated onSelteZoChildUpdated;

    public delegate void OnSelteZoChildUpdated(SelteZoChildBehaviour child);

    public SelteZoTableBehaviour SelteZoTable { get; private set; }

    public void Init(SelteZoTableBehaviour selteZoTable)
    {
        SelteZoTable = selteZoTable;
    }

    public void SetActive(bool active) {

        if (gameObject.activeSelf != active) {
            gameObject.SetActive(active);
            if (onSelteZoChildUpdated != null)
            {
                onSelteZoChildUpdated(this);
            }
        }
    }
}
