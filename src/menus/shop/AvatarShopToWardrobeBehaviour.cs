/*
 * Wardrobe tab. It looks up the catalogue info for each avatarcomplement3 object the account
 * holds, using the entity's Id, and shows that list in the complements grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarShopToWardrobeBehaviour : AvatarShopITabsCheck {
    public AvatarShopGridBehaviour ComplementsGrid;

    /// <summary>
    /// ComplementsGrid must be assigned in the inspector; a missing one throws as the component
    /// loads.
    /// </summary>
    void Awake() {
        if (null == ComplementsGrid) {
            throw new NullReferenceException("ComplementsGrid");
        }
    }

    public override void GoToGrid() {
        ICollection<BackendGameObjectInfo> gameObjects = new LinkedList<BackendGameObjectInfo>();
        AccountBehaviour accountBehaviour = PerpetuousObjectBehaviour.Instance.Account;
        BackendGameObjects idInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects;
        foreach (BackendEntityObject entityObject in accountBehaviour.GetUserObjectsByType(AlbeRixGameObjectType.avatarcomplement3.ToString())) {
            gameObjects.Add(idInfo[entityObject.Id]);
        }
        ComplementsGrid.Show(gameObjects);
    }
}
