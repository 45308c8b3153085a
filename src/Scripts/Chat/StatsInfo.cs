/// <summary>
/// The stats a backend user info asks for (its "ranking" mask).
/// </summary>
public static class StatsInfo
{
    public static readonly int All = BackendRankingPeriod.MASK_ALL;
}
