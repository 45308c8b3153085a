/// <summary>
/// Account actions done through Facebook (FacebookMethods).
/// </summary>
public enum FacebookActions { login_fb, create_user, convert_user, invite_friends }
