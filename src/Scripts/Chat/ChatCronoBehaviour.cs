using System;
using UnityEngine;

/// <summary>
/// Counts the seconds since it was added and tells OnChatCronoTic each whole second.
/// </summary>
public class ChatCronoBehaviour : MonoBehaviour
{
    public event Action<ChatCronoBehaviour, float> OnChatCronoTic;

    private float mSeconds;

    void Update()
    {
        int before = (int)mSeconds;
        mSeconds += Time.deltaTime;
        if ((int)mSeconds != before && OnChatCronoTic != null)
        {
            OnChatCronoTic(this, mSeconds);
        }
    }

    /// <summary>
    /// The time as a chat shows it: "mm:ss", or "h:mm:ss" from an hour on.
    /// </summary>
    public string ToStringMessage(float seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        return time.TotalHours >= 1
            ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
            : string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
    }
}
