/// <summary>
/// What closed a message popup: its accept or cancel button, its quit button (Close), or a retry.
/// </summary>
public enum MessagePopupActions { Accept, Cancel, Close, retry }
