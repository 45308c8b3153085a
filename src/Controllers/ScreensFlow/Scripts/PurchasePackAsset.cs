/*
 * Holds one purchasable pack's name, item count and item names as Unity-serialized data, plus a
 * display flag. ItemCount is stored apart from ItemList and is never compared with the list's
 * length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PurchasePackAsset {

    [SerializeField]
    private string name;

    [SerializeField]
    private int itemCount;

    [SerializeField]
    private List<string> itemList;

    /// <summary>
    /// Private and without SerializeField, so Unity does not save it; it starts as true on every
    /// new instance.
    /// </summary>
    private bool showItems = true;

    public PurchasePackAsset (string name = "Pack Name", int itemCount = 0) {
        this.name = name;
        this.itemCount = itemCount;
    }

    public string Name {
        get { return name; }
        set { name = value; }
    } 

    public int ItemCount {
        get { return itemCount; }
        set { itemCount = value; }
    }

    public bool ShowItems {
        get { return showItems; }
        set { showItems = value; }
    }

    public List<string> ItemList {
        get { return itemList; }
        set { itemList = value; }
    }
}
