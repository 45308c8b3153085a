using System;
using UnityEngine;

public class AvatarShopTabsBehaviour : MonoBehaviour {

    public void OnActivate(object isChecked) {
        GameObject tabBheavior = (bool)isChecked ? (GameObject) UICheckbox.current.gameObject : null;
        if (null != tabBheavior) {
            AvatarShopITabsCheck groupsBheavior = tabBheavior.GetComponent<AvatarShopITabsCheck>();
            if (null == groupsBheavior) {
                throw new ArgumentNullException("AvatarShopITabsCheck");
            }
            groupsBheavior.GoToGrid();
        }
    }
}
