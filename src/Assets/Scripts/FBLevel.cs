/*
 * Declares a struct of four unsigned integers and enums naming achievement kinds, append index
 * fields and backend error codes, four of them negative.
 */
using UnityEngine;
using System.Security.Cryptography;

internal struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}



public enum AchievementType
{
    roomsUnlocked,
    achievements
}


public enum AppendSearchIndexValues
{
    user,
    position,
    amount
}

public enum AppendIndexValues
{
    entityId,
    position,
    amount
}

public enum BackendErrorsTypes
{
    UNKNOWN = -4,
    NO_CONNECTION = -3,
    EMPTY_RESPONSE = -2,
    UNITY = -1,
    UNKNOWN_ELEMENT = 2
}
