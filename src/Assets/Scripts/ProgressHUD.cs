/*
 * A popup holding one ProgressBarBehaviour for one or more InProgressObjects, opened and closed
 * through the shared menu controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressHUD : MonoBehaviour {
    public GameObject popup;
	public ProgressBarBehaviour progressBar;

	void Awake() {
        if (null == popup) throw new System.NullReferenceException("popup");
        if (null == progressBar) throw new System.NullReferenceException("progressBar");
	}

    public void Hide() {
        PerpetuousObjectBehaviour.Instance.MenuController.Hide(gameObject, MenuShownAs.Popup);
    }

    public void Show(InProgressObjects inProgress) {
        Show(new LinkedList<InProgressObjects>(new InProgressObjects[]{inProgress}));
    }

	/// <summary>
	/// Init runs before the popup opens, so its Progress starts at 0 with only the new objects
	/// subscribed.
	/// </summary>
	public void Show(ICollection<InProgressObjects> inProgresses) {
		progressBar.Init(inProgresses);
        PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup(gameObject);
    }
}
