/*
 * Fills a fixed row of tournament items from the fans-challenge data each time the object is
 * enabled. Every item is first cleared; then each challenge with a non-negative turn_id is drawn
 * into the item at that index, with flags for highlight, button and "next" tag. When the current
 * challenge is Active, its slot also gets points: the faction totals from the "fansChallengeRes"
 * title data if a faction is chosen, or blanks if not. The items array must therefore be longer
 * than the largest turn_id.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.Json;

public class FansChallengeTournamentHandler : MonoBehaviour
{
    public FansChallengeTournamentItem[] items;

    private void OnEnable()
    {
        Init();
    }

    public void Init()
    {
        for (int i = 0; i < items.Length; i++)
        {
            items[i].Clear();
        }

        var currentChallenge = FansChallengeManager.CurrentChallenge;
        var nextChallenge = FansChallengeManager.NextChallenge;

        if (currentChallenge != null)
        {
            // The "next" tag is shown only while the current challenge is waiting or has ended.
            var waitOrEnded = currentChallenge.ChallengeStatus == FansChallengeData.Status.Ended || currentChallenge.ChallengeStatus == FansChallengeData.Status.Wait;

            var currentSlot = 0;

            foreach (var challenge in FansChallengeData.objectList)
            {
                if (challenge.Value.turn_id >= 0)
                {
                    // Since && binds tighter than ||, a current challenge is highlighted when it
                    // is Active, or when it is Processing and a faction is chosen. The third
                    // argument alone makes no button clickable, because Set also requires the
                    // highlight.
                    items[challenge.Value.turn_id].Set(challenge.Value, challenge.Value == currentChallenge &&
                        (currentChallenge.ChallengeStatus == FansChallengeData.Status.Active ||
                        currentChallenge.ChallengeStatus == FansChallengeData.Status.Processing && FansChallengeManager.FactionSelection != 0),
                        currentChallenge != null && currentChallenge.ChallengeStatus == FansChallengeData.Status.Active,
                        waitOrEnded && nextChallenge != null && nextChallenge.challengeId == challenge.Key);
                }

                // currentSlot stays 0 if the current challenge is not in objectList.
                if (challenge.Value == currentChallenge)
                {
                    currentSlot = challenge.Value.turn_id;
                }
            }

            if (currentChallenge.ChallengeStatus == FansChallengeData.Status.Active)
            {
                if (FansChallengeManager.FactionSelection != 0)
                {
                    // The callback runs later, when the title data arrives, and writes into the
                    // slot captured in currentSlot.
                    PlayfabManager.Instance.LoadTitleData("fansChallengeRes", (result) =>
                    {
                        // The title-data value is parsed as a JSON object read through the keys
                        // faction_1 and faction_2.
                        var factionTotals = result["fansChallengeRes"].DeserializeObject<JsonObject>();

                        items[currentSlot].SetPoints(factionTotals["faction_1"].ToString(), factionTotals["faction_2"].ToString());
                    });
                }
                else
                {
                    // With no faction chosen, the current slot shows empty points and its stars
                    // are hidden.
                    items[currentSlot].SetPoints();
                }
            }
        }
        else
        {
            // With no current challenge, no item is highlighted or clickable; only the "next" tag
            // can appear.
            foreach (var challenge in FansChallengeData.objectList)
            {
                if (challenge.Value.turn_id >= 0)
                {
                    items[challenge.Value.turn_id].Set(challenge.Value, false, false, nextChallenge != null && nextChallenge.challengeId == challenge.Key);
                }
            }
        }

    }
}
