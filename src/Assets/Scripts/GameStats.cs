using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's game statistics (games played, logins, friends, stickers...), kept in PlayerPrefs.
/// Achievements listen to them: one is accomplished when its statistic reaches its value.
/// </summary>
public class GameStats
{
    private const string PREFS_PREFIX = "GameStats.";

    private static GameStats instance;
    public static GameStats Instance
    {
        get { return instance ?? (instance = new GameStats()); }
    }

    private readonly List<Achievement> listeners = new List<Achievement>();

    public float Get(string key)
    {
        // A statistic never set reads as 0.
        return PlayerPrefs.GetFloat(PREFS_PREFIX + key, 0f);
    }

    public void Set(string key, float value)
    {
        PlayerPrefs.SetFloat(PREFS_PREFIX + key, value);
        // Saved on every change, so a statistic survives a quit right after it.
        PlayerPrefs.Save();
        // Iterates over a copy because Check removes accomplished achievements from listeners.
        foreach (Achievement achievement in listeners.ToArray())
        {
            if (achievement.Stat == key)
            {
                Check(achievement, value);
            }
        }
    }

    public void Add(string key, float amount)
    {
        Set(key, Get(key) + amount);
    }

    /// <summary>
    /// Listens for the achievement's statistic (once per achievement); it may be accomplished already.
    /// </summary>
    public void AddStatListener(Achievement achievement)
    {
        // Registering the same Id twice does nothing. The immediate check accomplishes at once an
        // achievement whose statistic has already reached its value.
        if (achievement == null || listeners.Exists(a => a.Id == achievement.Id))
        {
            return;
        }
        listeners.Add(achievement);
        Check(achievement, Get(achievement.Stat));
    }

    private void Check(Achievement achievement, float value)
    {
        // Reached at a value equal or above. It is removed before Accomplish, so it fires once per
        // registration.
        if (achievement.Value <= value)
        {
            listeners.Remove(achievement);
            achievement.Accomplish();
        }
    }
}

/// <summary>
/// An achievement (catalogue object of type "achievement") and its condition, from its config:
/// {"stat": statistic name, "value": the value to reach}.
/// </summary>
public class Achievement
{
    public int Id { get; private set; }
    public string Stat { get; private set; }
    public float Value { get; private set; }

    /// <summary>
    /// The achievement, or null when its config holds no condition.
    /// </summary>
    public static Achievement IntanceNew(int id, string config)
    {
        // A config with no "stat" or no "value" yields null and a warning. The value may be any
        // JSON number.
        var condition = string.IsNullOrEmpty(config) ? null : MiniJSON.JsonDecode(config) as Dictionary<string, object>;
        string stat = condition != null ? SecureDictionaryAccesor.Get<string>(condition, "stat") : null;
        if (stat == null || !condition.ContainsKey("value"))
        {
            Logging.LogWarning("Achievement {0} without condition: {1}", id, config);
            return null;
        }
        return new Achievement { Id = id, Stat = stat, Value = Convert.ToSingle(condition["value"]) };
    }

    /// <summary>
    /// Tells the backend the user got it, then the account owns it.
    /// </summary>
    public void Accomplish()
    {
        AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
        BackendMethods3.AccomplishAchievement3(account.UserId, Id, AlbeRixConfig.GameName, (ok, response) =>
        {
            if (ok)
            {
                // The account owns it only once the backend accepts. A failure leaves it unowned
                // locally.
                account.SetUserObjectAmount(Id, 1);
            }
        });
    }
}

/// <summary>
/// Which rankings a user's info brings (GetUserInfo "ranking" mask).
/// </summary>
public static class StatsInfo
{
    public static readonly int All = BackendRankingPeriod.MASK_ALL;
}
