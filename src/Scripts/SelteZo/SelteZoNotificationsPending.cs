/// <summary>
/// The count of notifications not read yet, shown on the SelteZo bar's notifications button.
/// </summary>
public class SelteZoNotificationsPending
{
    private static SelteZoNotificationsPending instance;
    public static SelteZoNotificationsPending Instance
    {
        get { return instance ?? (instance = new SelteZoNotificationsPending()); }
    }

    public int Count { get; private set; }

    public void AddPendingItem()
    {
        Count++;
    }

    public void RemoveItemToRead()
    {
        if (Count > 0)
        {
            Count--;
        }
    }
}
