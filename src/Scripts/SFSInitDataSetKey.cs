/// <summary>
/// Keys of the SmartFox connection data (SFSInitData).
/// </summary>
public enum SFSInitDataSetKey { url, port, zone, room, protocol, extensionName, extensionClassName }
