/*
 * Shows the average progress of a set of InProgressObjects as the fill of a UISprite on the same
 * GameObject. Awake creates the list, Init refills it and subscribes to each object's onChange,
 * and each change recomputes the average, fills the sprite and raises onProgressBarUpdated.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressBarBehaviour : MonoBehaviour {

	/// <summary>
	/// the sprite which will be filled to show progress.
	/// Must be in the same GameObject
	/// </summary>
	private UISprite bar;

	/// <summary>
	/// The progress which will be aggregated from In Progress Objects
	/// </summary>
	/// <value>The progress.</value>
	public float Progress {get; private set;}

	/// <summary>
	/// Must run after Awake, which creates the list used as the lock. Old entries are unsubscribed
	/// first, so re-initialising drops them; a null collection leaves the bar empty.
	/// </summary>
	public void Init(ICollection<InProgressObjects> inProgresses) {
		lock(this.inProgresses) {
			ClearInProgresses();
			if (inProgresses != null) {
                foreach (InProgressObjects inProgress in inProgresses) {
                    this.inProgresses.Add(inProgress);
                    inProgress.onChange += OnProgressChange;
                }
			}
		}
	}

	public delegate void OnProgressBarUpdated(ProgressBarBehaviour instance, float progressBefore);
	public OnProgressBarUpdated onProgressBarUpdated;

	void Awake() {
		bar = GetComponent<UISprite>();
		if (null == bar) {
            throw new System.InvalidOperationException(
                    "ProgressBarBehaviour must share GameObject with one UISprite",
                    new System.ArgumentException("bar"));
		}
        inProgresses = new LinkedList<InProgressObjects>();
        ClearInProgresses();
    }

    /// <summary>
    /// Handlers are detached before clearing so removed objects stop calling back; Progress resets
    /// to 0 but the sprite's fill waits for the next change.
    /// </summary>
    private void ClearInProgresses() {
        foreach (InProgressObjects inProgress in inProgresses) {
            inProgress.onChange -= OnProgressChange;
        }
        inProgresses.Clear();
        Progress = 0f;
    }

	private void OnProgressChange(InProgressObjects inProgress, int count) {
		lock(inProgresses) {
			float temp = 0f;
            // Each object weighs equally: with two at 0.5 and 1.0 this sums 0.25 + 0.5 = 0.75.
            foreach (InProgressObjects i in inProgresses) {
				temp += i.Progress / inProgresses.Count;
            }
			// Listeners get the old value; the new one is read from instance.Progress.
			float before = Progress;
			Progress = temp;
			bar.fillAmount = temp;
			Logging.LogVerbose("Progress Bar, progress = {0}", Progress);
			if (onProgressBarUpdated != null) {
				onProgressBarUpdated(this, before);
			}
		}
	}

	private ICollection<InProgressObjects> inProgresses;
}
