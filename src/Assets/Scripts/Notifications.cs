using System;
using CyteTec.Concurrent;
using UnityEngine;

/// <summary>
/// A notification of the notifications popup: builds its row (CreateInstance) and is notified as read
/// (Notify) when shown. onNotify is the work that tells the backend it was read; onAccept and onCancel
/// answer it (friendship requests).
/// </summary>
public abstract class Notifications
{
    protected string mMessage;
    /// <summary>
    /// Protected state for subclasses. This class itself never reads or writes these fields.
    /// </summary>
    protected bool isDone;
    protected TaskAction onNotify;
    protected Action onAccept;
    protected Action onCancel;

    public abstract GameObject CreateInstance();

    /// <summary>
    /// The row was answered.
    /// </summary>
    protected abstract void OnActionDone();

    public abstract void Notify();
}
