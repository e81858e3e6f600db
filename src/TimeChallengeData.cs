/*
 * Holds one timed challenge's schedule, entry cost and currency, reward and the bike data for its
 * rider, with a static table of challenges keyed by id. Whether the challenge is new, active or
 * ended is worked out on each read by comparing the start and end times with the current UTC time.
 * The rider's name and number are looked up in BikeData.objectList using bikeData.ID, so bikeData
 * must be set before those properties are read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimeChallengeData
{
    /// <summary>
    /// Table of challenges keyed by their id.
    /// </summary>
    public static Dictionary<string, TimeChallengeData> objectList;

    public string id;
    public DateTime dateStart;
    public DateTime dateEnd;
    public CurrencyType costType;
    public int cost;
    public CurrencyType rewType;
    public int rew;
    public string rew_lbl;
    public int track;
    public PlayerBikeXpData bikeData;

    public enum Status
    {
        New,
        Active,
        Ended
    }

    public DateTime GetChallengeStart()
    {
        return dateStart;
    }

    public DateTime GetChallengeEnd()
    {
        return dateEnd;
    }

    public bool IsNew
    {
        get
        {
            return GetChallengeStart() > DateTime.UtcNow;
        }
    }

    public bool IsActive
    {
        get
        {
            return GetChallengeStart() < DateTime.UtcNow && DateTime.UtcNow < GetChallengeEnd();
        }
    }

    public bool IsEnded
    {
        get
        {
            return DateTime.UtcNow >= GetChallengeEnd();
        }
    }

    /// <summary>
    /// New is checked before Active, and any time that matches neither falls through to Ended.
    /// </summary>
    public Status ChallengeStatus
    {
        get
        {
            if (IsNew)
            {
                return TimeChallengeData.Status.New;
            }
            else if (IsActive)
            {
                return TimeChallengeData.Status.Active;
            }
            else
            {
                return TimeChallengeData.Status.Ended;
            }
        }
    }

    public string RiderName
    {
        get
        {
            // Joins the first name and surname with a single space; for example "Ana" and "Ruiz"
            // give "Ana Ruiz".
            return BikeData.objectList[bikeData.ID].name + " " + BikeData.objectList[bikeData.ID].surname;
        }
    }

    public string RiderNum
    {
        get
        {
            return BikeData.objectList[bikeData.ID].number;
        }
    }

}
