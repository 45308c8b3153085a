/*
 * Shop tab that shows the cart. It asks shopAvatarBehaviour for the ids of shown complements the
 * account does not own yet. It resolves each id to its game-object info through the global game
 * info table, then hands that list to the complements grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarShopToCartBehaviour : AvatarShopITabsCheck {
    public AvatarShopGridBehaviour ComplementsGrid;

    public shopAvatarBehaviour ShopAvatar;

    /// <summary>
    /// Both references must be assigned in the inspector, so a missing one throws as the component
    /// loads.
    /// </summary>
    void Awake() {
        if (null == ComplementsGrid) {
            throw new NullReferenceException("ComplementsGrid");
        }
        if (null == ShopAvatar) {
            throw new NullReferenceException("ShopAvatar");
        }
    }

    public override void GoToGrid() {
        ICollection<BackendGameObjectInfo> gameObjects = new LinkedList<BackendGameObjectInfo>();
        BackendGameObjects idInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects;
        using (IEnumerator<int> complementIdEnumerator = ShopAvatar.GetCart().GetEnumerator()) {
            while (complementIdEnumerator.MoveNext()) {
                gameObjects.Add(idInfo[complementIdEnumerator.Current]);
            }
        }
        ComplementsGrid.Show(gameObjects);
    }
}
