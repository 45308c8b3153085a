// Stands in for LeanTween, the tweening library (outside code): moveLocalY moves the object's local Y to the
// value given, evenly over the time given (LeanTween's default linear ease), a step each frame.
using System.Collections;
using UnityEngine;

public static class LeanTween
{
    public static void moveLocalY(GameObject gameObject, float to, float time, Hashtable optional = null)
    {
        LeanTweenMoveLocalY tween = gameObject.GetComponent<LeanTweenMoveLocalY>();
        if (tween == null) tween = gameObject.AddComponent<LeanTweenMoveLocalY>();
        tween.Begin(to, time);
    }
}

/// <summary>The running moveLocalY of one object; a new one on the same object takes over from where it is.</summary>
public class LeanTweenMoveLocalY : MonoBehaviour
{
    private float from, to, time, elapsed;
    private bool running;

    internal void Begin(float to, float time)
    {
        from = transform.localPosition.y;
        this.to = to;
        this.time = time;
        elapsed = 0f;
        running = true;
    }

    void Update()
    {
        if (!running) return;
        elapsed += Time.deltaTime;
        float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(p.x, Mathf.Lerp(from, to, t), p.z);
        running = t < 1f;
    }
}
