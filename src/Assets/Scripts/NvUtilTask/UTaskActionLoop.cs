/*
 * Runs a subclass-supplied TaskAction repeatedly on a UTaskQueue from Unity's Update. Awake calls
 * Init, then finds the queue on the owner component whose id equals taskQueueId. Start calls
 * InitOnStart and builds the TaskActionLoop from GetAction and GetEventHandler. Each frame counts
 * nextWorkInSeconds down; at zero it pushes the current repetitions and period into the loop,
 * calls DoWork(true), and waits the returned milliseconds before the next run. doNow forces an
 * immediate run and switches the loop back on.
 */
using CyteTec.Concurrent;
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class UTaskActionLoop : MonoBehaviour {
    public Component taskQueueOwner;
    public String taskQueueId;
    public int period = 1000;
    public int repetitions;
    public float nextWorkInSeconds;
    public bool isOn = true;
    public bool doNow = false;

    protected UTaskQueue taskQueue;
    private TaskActionLoop actionLoop;

    void Awake () {
        Init();
        if (taskQueueOwner == null) {
            // With no owner set, the queue is searched among the components of this same
            // GameObject.
            taskQueueOwner = GetComponent<Component>();
        }
        actionLoop = null;
        taskQueue = null;

        var taskQueues = taskQueueOwner.GetComponents<UTaskQueue>();
        foreach (var t in taskQueues) {
            if (taskQueueId == t.GetId()) {
                taskQueue = t;
                break;
            }
        }
    }

    void Start () {
        InitOnStart();
        if (taskQueue != null) {
            // If no queue matched taskQueueId, actionLoop stays null and Update never does any
            // work.
            actionLoop = new TaskActionLoop(taskQueue.taskQueue, GetAction(), repetitions, period, GetEventHandler(), null);
        }
    }

    protected virtual void InitOnStart() {
    }

    protected virtual EventHandler<TaskQueueEventArgs> GetEventHandler() {
        return null;
    }

    protected abstract void Init();
    protected abstract TaskAction GetAction();

    void Update () {
        if (doNow) {
            nextWorkInSeconds = 0f;
            isOn = true;
            doNow = false;
        }
        if (isOn && actionLoop != null) {
            if (nextWorkInSeconds <= 0f) {
                actionLoop.repetitions = repetitions;
                actionLoop.periodMilliseconds = period;
                long done = actionLoop.DoWork(true);
                // A negative result switches the loop off; otherwise, for example, 1500 gives a
                // 1.5 second wait.
                isOn = done >= 0L;
                if (isOn) {
                    nextWorkInSeconds = done / 1000f;
                }
            } else {
                nextWorkInSeconds -= Time.deltaTime;
            }
        }
    }

    void Loop() {
        actionLoop.repetitions = repetitions;
        actionLoop.periodMilliseconds = period;
        long done = actionLoop.DoWork(false);
        if (done >= 0L) {
            // Loop reschedules itself through a coroutine for as long as DoWork returns a
            // non-negative delay.
            StartCoroutine(Coroutines.WaitAndRetry(done / 1000f, () => { Loop(); }));
        }
    }
}
