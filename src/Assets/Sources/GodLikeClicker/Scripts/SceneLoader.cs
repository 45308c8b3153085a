/*
 * Loads MenusScene asynchronously while the progress HUD tracks one object holding 100 anonymous
 * units, removed as loading advances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneLoader : MonoBehaviour
{
    public ProgressHUD ProgressHUD;
    AsyncOperation asyncLoad;
    ICollection<InProgressObjects> progressLoad;
    InProgressObjects loadObject;

    void Awake()
    {
    }

	// Use this for initialization
	void Start ()
    {
        this.loadObject = new InProgressObjects(string.Empty);
        this.loadObject.AddAnonymous(100);
        this.progressLoad = new LinkedList<InProgressObjects>();
        this.progressLoad.Add(this.loadObject);
        this.ProgressHUD.Show(this.progressLoad);

        StartCoroutine(LoadMenuScene());
	}

    IEnumerator LoadMenuScene()
    {
        this.asyncLoad = Application.LoadLevelAsync("MenusScene");
        
        while (!this.asyncLoad.isDone)
        {
            // Removes the gap between the load's progress and the tracker's own progress, scaled
            // to the 100 units added in Start.
            this.loadObject.RemoveAnonymous((this.asyncLoad.progress - this.loadObject.Progress) * 100);
            yield return null;
        }
        this.loadObject.RemoveAnonymous((this.asyncLoad.progress - this.loadObject.Progress) * 100);
    }
}
