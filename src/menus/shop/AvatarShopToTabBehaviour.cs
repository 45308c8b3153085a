/*
 * Shop tab that walks every avatarcomplement3 game object in the catalogue. It keeps only those
 * that belong to this tab and suit the account's gender, then shows them in the complements grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarShopToTabBehaviour : AvatarShopITabsCheck {
    public AvatarShopGridBehaviour ComplementsGrid;

    public string TabName;

    void Awake() {
        if (null == ComplementsGrid) {
            throw new NullReferenceException("ComplementsGrid");
        }
    }

    public override void GoToGrid() {
        ICollection<BackendGameObjectInfo> gameObjects = new LinkedList<BackendGameObjectInfo>();
        AlbeRixGender gender = PerpetuousObjectBehaviour.Instance.Account.Gender;
        BackendGameObjects idInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects;
        foreach (int gameObjectId in idInfo.GetIdsByType(AlbeRixGameObjectType.avatarcomplement3.ToString())) {
            BackendGameObjectInfo complement = idInfo[gameObjectId];
            string tabName = GameObjectInfoAccessor.GetExtraData<string>(complement, AlbeRixGameObjectTypeInfo.avatarcomplement_tab, null);
            // An empty TabName turns off tab filtering, so every complement passes. Otherwise the
            // complement's avatarcomplement_tab extra data must match TabName exactly.
            if (!string.IsNullOrEmpty(TabName) && TabName != tabName) {
                continue;
            }
            AlbeRixGender genderParsed = AlbeRixGender.u;
            // A complement whose gender extra data cannot be parsed is skipped.
            if (!SecureEnum.TryParse<AlbeRixGender>(GameObjectInfoAccessor.GetExtraData<string>(complement, AlbeRixGameObjectTypeInfo.avatarcomplement_gender),
                out genderParsed)) {
                continue;
            }
            // Gender u passes for any account. A complement with any other gender is shown only
            // when it equals the account's gender.
            if (AlbeRixGender.u != genderParsed && gender != genderParsed) {
                continue;
            }
            gameObjects.Add(complement);
        }
        ComplementsGrid.Show(gameObjects);
    }
}
