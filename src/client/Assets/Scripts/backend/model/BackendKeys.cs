/// <summary>
/// The arrays of a backend extra data block.
/// </summary>
public enum BackendExtraDataKey { properties, integers, floats }

/// <summary>
/// User info fields; their names are the backend parameter names.
/// </summary>
public enum BackendUserInfoKey { userId, avatar }

public enum BackendInteractionType { friendship, recommendation_email, recommendation_fb }
