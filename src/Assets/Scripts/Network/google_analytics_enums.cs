/// <summary>
/// Keys of the parameters a Google Analytics request can require.
/// </summary>
public enum GoogleAnalyticsParameters { ScreenRes, AppName, PropertyId, BundleID, ClientID, AppVersion, Screen, EventCategory, EventAction }

public enum GoogleAnalyticsResponseStatus { Ok, Error, NoConnection }
