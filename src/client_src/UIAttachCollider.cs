using UnityEngine;

public class UIAttachCollider : MonoBehaviour {
	
	// Update is called once per frame
	void Update () {
		NGUITools.AddWidgetCollider(gameObject);
	}
}
