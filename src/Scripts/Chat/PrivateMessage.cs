using Sfs2X.Entities;

/// <summary>
/// A message of a private chat, as BuddiesBehaviour.AddBuddyMessage receives it.
/// </summary>
public class PrivateMessage
{
    public PrivateMessage(User sender, int senderId, string name, string message, bool isItMe, int level, string avatar, string country)
    {
        Sender = sender;
        SenderId = senderId;
        Name = name;
        Message = message;
        IsItMe = isItMe;
        Level = level;
        Avatar = avatar;
        Country = country;
    }

    public User Sender { get; private set; }
    public int SenderId { get; private set; }
    public string Name { get; private set; }
    public string Message { get; private set; }
    /// <summary>
    /// Chooses the row type: rows for my messages show only the text.
    /// </summary>
    public bool IsItMe { get; private set; }
    public int Level { get; private set; }
    public string Avatar { get; private set; }
    public string Country { get; private set; }
}
