/*
 * Passes a shop tab checkbox's activation to the AvatarShopITabsCheck component on that checkbox's
 * object, so the component can fill its grid. Unchecking a tab does nothing.
 */
using System;
using UnityEngine;

public class AvatarShopTabsBehaviour : MonoBehaviour {

    public void OnActivate(object isChecked) {
        GameObject tab = (bool)isChecked ? UICheckbox.current.gameObject : null;
        if (null != tab) {
            AvatarShopITabsCheck tabBehaviour = tab.GetComponent<AvatarShopITabsCheck>();
            if (null == tabBehaviour) {
                // A checked tab without an AvatarShopITabsCheck component is a setup error and
                // throws.
                throw new ArgumentNullException("AvatarShopITabsCheck");
            }
            tabBehaviour.GoToGrid();
        }
    }
}
