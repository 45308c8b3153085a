using CyteTec.Concurrent;
using UnityEngine;

/// <summary>
/// Runs a TaskActionAutoLoop on the frame loop: its work every period while the loop goes on; then it destroys itself.
/// </summary>
public class UTaskActionAutoLoop : MonoBehaviour {
    public float nextWorkInSeconds;

    public TaskActionAutoLoop autoLoop { get; private set; }

    public static UTaskActionAutoLoop NewInsance(TaskActionAutoLoop autoLoop) {
        var uAutoLoop = new GameObject("UTaskActionAutoLoop").AddComponent<UTaskActionAutoLoop>();
        uAutoLoop.autoLoop = autoLoop;
        return uAutoLoop;
    }

    void Update () {
        // Starts at 0, so the first work runs on the first Update.
        if (nextWorkInSeconds > 0f) {
            nextWorkInSeconds -= Time.deltaTime;
            return;
        }
        // DoWork gives the milliseconds to the next work, e.g. 1500 waits 1.5 s. A negative value
        // ends the loop and its GameObject.
        long next = autoLoop.DoWork();
        if (next < 0L) {
            Destroy(gameObject);
        } else {
            nextWorkInSeconds = next / 1000f;
        }
    }
}
