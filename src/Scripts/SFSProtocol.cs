/// <summary>
/// How the SmartFox server is reached: its address directly, through a DNS lookup, or by TCP.
/// </summary>
public enum SFSProtocol { direct, dns, TCP }
