/*
 * Fills a friend's profile panel from PlayFab data and computes a career progress percentage.
 * GetUserData requests seven user-data keys for a PlayFab id, and when the reply arrives, only the
 * player level text and the VIP badge sprite are updated from it. LoadProfile is a coroutine that
 * downloads an image URL into the raw image. PercProgression weights races so each championship
 * counts equally.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using System;

public class FriendPanelHandler : MonoBehaviour {

    public Image     playerIcon;
    public Text      playerName;
    public Text      playerLevel;
    public Image     playerVipIcon;
    public Text      singleWictory;
    public Text      multyWictory;
    public Text      bikeLevel;
    public Image      bikeManufactory;
    public Text      bikeName;
    public Text      bikeModel;
    public Image       spd;
    public Image       acc;
    public Image       grp;
    public Text      spdLevel;
    public Text      accLevel;
    public Text      grpLevel;
    public RawImage Rimage;

    void GetUserData(string PlayFabId)
    {
        List<string> dataKeys = new List<string>();
        dataKeys.Add("equip");
        dataKeys.Add("playerlevel");
        dataKeys.Add("profileImageUrl");
        dataKeys.Add("races_won");
        dataKeys.Add("vipLevel");
        dataKeys.Add("vipXP");
        dataKeys.Add("enLastTime");

        var request = new GetUserDataRequest
        {
            PlayFabId = PlayFabId,
            Keys = dataKeys
        };
        // The request runs asynchronously; the panel changes only when the success callback fires.
        PlayFabClientAPI.GetUserData(request, result =>
        {
            if (result.Data == null || result.Data.Count == 0) { } else
            {
                if (result.Data.ContainsKey("equip")) { }
                if (result.Data.ContainsKey("playerlevel")) { playerLevel.text = result.Data["playerlevel"].Value; }
                if (result.Data.ContainsKey("races_won")) { }
                if (result.Data.ContainsKey("vipLevel"))
                {
                    // The stored value is a JSON-encoded string, parsed to the key for the VIP
                    // table; that row's icon names the sprite under "VIPBadges/".
                    var level = result.Data["vipLevel"].Value.DeserializeObject<string>();
                    playerVipIcon.sprite = Resources.Load<Sprite>("VIPBadges/" + VipBonusData.objectList[level].icon);
                }
                else { }
                if (result.Data.ContainsKey("profileImageUrl")) { }
            }
        }, error => { });
    }

    private IEnumerator LoadProfile(string url)
    {
        var www = new WWW(url);
        // Yielding the WWW object suspends the coroutine until the download completes.
        yield return www;

        Rimage.texture = www.texture;
        // Setting the colour to white shows the texture untinted.
        Rimage.color = Color.white;
    }

    private static Action<PlayFabError> pn;

    private float PercProgression()
    {
        // Each championship is worth 16 in total, divided evenly among its cities: with 4 cities,
        // each race weighs 4, so winning 2 adds 8 of 16.
        float championshipWeight = 16;
        float totalWeight = 0;
        float wonWeight = 0;

        foreach (var race in SinglePlayerRacesData.objectList)
        {
            // The divisor is the championship's city count, so each race is treated as one city of
            // it.
            var raceWeight = championshipWeight / CareerChampionshipData.objectList[race.Value.id_championship].citys.Count;
            if (PlayerData.Instance.RacesWon.Contains(race.Value.id)) { wonWeight += raceWeight; }
            totalWeight += raceWeight;

        }

        // If there are no races, totalWeight is 0 and this becomes 0/0, which is NaN.
        return wonWeight / totalWeight * 100;
    }

}
