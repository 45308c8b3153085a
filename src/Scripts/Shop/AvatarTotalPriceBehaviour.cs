/*
 * Keeps a label showing the mannequin's TotalPrice; it is set once in Start and again on every
 * onSlotsUpdated until the component is destroyed.
 */
using UnityEngine;

public class AvatarTotalPriceBehaviour : MonoBehaviour
{
    public UILabel LabelPrice;
    public MannequinReferenceBehaviour Mannequin;

    void Awake()
    {
        if (null == LabelPrice) { throw new System.NullReferenceException("LabelPrice"); }
        if (null == Mannequin) { throw new System.NullReferenceException("Mannequin"); }
    }

    void Start()
    {
        OnSlotsUpdated(Mannequin);
        Mannequin.onSlotsUpdated += this.OnSlotsUpdated;
    }

    void OnDestroy()
    {
        Mannequin.onSlotsUpdated -= this.OnSlotsUpdated;
    }

    public void OnSlotsUpdated(MannequinReferenceBehaviour mannequin)
    {
        // The float total is truncated to int before formatting.
        LabelPrice.text = AlbeRixConsts.ToStringInt((int)mannequin.TotalPrice);
    }
}
