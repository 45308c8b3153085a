/// <summary>
/// Types of the game objects (catalogue items) that the client asks for by name (BackendGameObjectInfo "type").
/// </summary>
public enum AlbeRixGameObjectType { achievement, avatarcomplement3, slot }
