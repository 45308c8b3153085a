/// <summary>
/// Whether the top bar's settings table is shown (deployed) or hidden (undeployed, also read as Collapsed).
/// </summary>
public enum SelteZoSettingsDeployment
{
    undeployed,
    deployed,
    Collapsed = undeployed
}
