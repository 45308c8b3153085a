/*
 * Holds a TaskQueue built in Awake with StartsON and exposes Id so loop components can find it by
 * id.
 */
using UnityEngine;
using UnityEngine.UI;
using CyteTec.Concurrent;

public class UTaskQueue : MonoBehaviour, Identificable {
    public string Id;
    public bool StartsON = true;
    public TaskQueue taskQueue { get; private set; }

    void Awake() {
        taskQueue = new TaskQueue(StartsON);
    }

    public string GetId() {
        return Id;
    }
}
