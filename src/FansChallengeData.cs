/*
 * Describes a fans challenge and keeps every loaded one in a static table keyed by challengeId.
 * Its phase is computed on each read by comparing DateTime.UtcNow with dateStart, dateEnd and
 * dateProcess. The static helpers look up the challenge whose id FansChallengeManager reports as
 * current. FactionCardData holds one faction's id, name, number and points.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FansChallengeData
{
    static public Dictionary<int, FansChallengeData> objectList = new Dictionary<int, FansChallengeData>();

    public int challengeId;
    public DateTime dateStart;
    public DateTime dateEnd;
    public DateTime dateProcess;
    public int cost;
    public int win_points;
    public int lose_point;
    public Dictionary<string,FactionCardData> factions = new Dictionary<string, FactionCardData>();

    public int[] trackPool250;
    public int[] trackPool450;
    public CurrencyType rewType;
    public int rew;
    public int turn_id;

    public enum Status
    {
        New,
        Wait,
        Active,
        Processing,
        Ended
    }

    /// <summary>
    /// Tests phases in the order New, Wait, Active, Processing and falls back to Ended. All bounds
    /// are strict, so at exactly dateStart or dateEnd no earlier test passes and the result is
    /// Ended for that instant.
    /// </summary>
    public Status ChallengeStatus
    {
        get
        {
            if (IsNew)
            {
                return Status.New;
            }
            else if (IsWait)
            {
                return Status.Wait;
            }
            else if (IsActive)
            {
                return Status.Active;
            }
            else if (IsProcessing)
            {
                return Status.Processing;
            }
            else
            {
                return Status.Ended;
            }
        }
    }

    public bool IsNew { get {
            return GetChallengeStart().AddDays(-2.0) > DateTime.UtcNow;
        } }

    public bool IsWait
    {
        get
        {
            return GetChallengeStart().AddDays(-2.0) < DateTime.UtcNow && DateTime.UtcNow < GetChallengeStart();
        }
    }

    public bool IsActive
    {
        get
        {
            return GetChallengeStart() < DateTime.UtcNow && DateTime.UtcNow < GetChallengeEnd();
        }
    }

    public bool IsProcessing
    {
        get
        {
            return GetChallengeEnd() < DateTime.UtcNow && DateTime.UtcNow < GetChallengeProcessed();
        }
    }

    /// <summary>
    /// Unlike ChallengeStatus, this is true from dateEnd onward, including the processing window.
    /// For example, one day after dateEnd with dateProcess two days after it, ChallengeStatus is
    /// Processing while IsEnded is true.
    /// </summary>
    public bool IsEnded
    {
        get
        {
            return !IsActive && !IsWait && DateTime.UtcNow >= GetChallengeEnd();
        }
    }

    static public int ChallengeID
    {
        get
        {
            if (FansChallengeManager.CurrentChallenge != null)
            {
                return FansChallengeManager.CurrentChallenge.challengeId;
            }
            else
            {
                // int.MinValue marks that no challenge is current. GetChallengeWinPoints then
                // returns 0, while GetFactions indexes objectList directly and needs the id to be
                // present.
                return int.MinValue;
            }
        }
    }

    static public FactionCardData[] GetFactions()
    {
        int id = ChallengeID;
        // Copies the dictionary's values into a new array, so callers can change the array without
        // touching factions.
        FactionCardData[] factions = new FactionCardData[objectList[id].factions.Count];
        objectList[id].factions.Values.CopyTo(factions, 0);
        return factions;
    }

    public DateTime GetChallengeStart()
    {
        return dateStart;
    }

    public DateTime GetChallengeEnd()
    {
        return dateEnd;
    }

    public DateTime GetChallengeProcessed()
    {
        return dateProcess;
    }

    static public int GetChallengeWinPoints()
    {
        int id = ChallengeID;
        if (objectList.ContainsKey(id))
        {
            return objectList[id].win_points;
        }
        else
            return 0;
    }

    public void DebugData()
    {
        // Logged as an error; dates print as day.month.year without zero padding.
        Debug.LogError(
            "FANS CHALLENGE " + challengeId + ": state " + ChallengeStatus.ToString()
            + "\nstart: " + dateStart.Day + "." + dateStart.Month + "." + dateStart.Year + ", end: "
            + dateEnd.Day + "." + dateEnd.Month + "." + dateEnd.Year
            + "\ncost: " + cost + ", rew points " + win_points);
    }

    public FansChallengeData() { }
}

public class FactionCardData
{
    public string id;

    public string name;

    public string number;

    public int points;

    public FactionCardData() { }
}
