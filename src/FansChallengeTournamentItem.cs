/*
 * Draws one tournament row showing the two factions of a challenge, indexed as riders 0 and 1. Set
 * copies names, faction keys, points and text colours from the challenge data. It then picks
 * shields and stars by status: an Ended challenge shows final points and marks the winner, and any
 * other status shows both normal shields, with stars only while Active. SetPoints writes the point
 * texts and shows a star only beside a non-empty value, and Clear resets the row before it is
 * reused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FansChallengeTournamentItem : MonoBehaviour
{
    public RiderTag[] riders;
    public GameObject selected;
    public Button button;

    public bool activeChallenge = false;

    public GameObject tagNext;

    [Serializable]
    public class RiderTag
    {
        public Image riderNum;
        public Text riderPoints;
        public Text riderSurname;

        public GameObject star;

        /// <summary>
        /// Copied from the faction data in Set and compared to choose the winning shield of an
        /// ended challenge.
        /// </summary>
        public int points;

        /// <summary>
        /// Key into fsd.factions, used later in Set to look up the faction's shield number.
        /// </summary>
        public string idFaction;
    }

    public void Set(FansChallengeData fsd, bool active, bool withButton, bool tagNext)
    {
        activeChallenge = active;

        selected.SetActive(active);

        // The button is clickable only on a highlighted row that also asks for a button.
        button.interactable = active && withButton;

        this.tagNext.SetActive(tagNext);

        {
            int i = 0;

            // Rider slots are filled in the order the factions dictionary enumerates: the first
            // faction goes to riders[0].
            foreach (var f in fsd.factions)
            {
                // A name with a space shows only the word after the first space, so "A B C"
                // displays "B".
                if(riders[i].riderSurname != null && f.Value.name.Contains(" "))
                    riders[i].riderSurname.text = f.Value.name.Split(' ')[1];
                else
                    riders[i].riderSurname.text = f.Value.name;

                riders[i].idFaction = f.Key;

                // selected was just set from the active flag, so text is black on a highlighted
                // row and white otherwise.
                var color = selected.activeSelf ? Color.black : Color.white;

                riders[i].riderSurname.color = color;
                riders[i].riderPoints.color = color;

                riders[i].points = f.Value.points;

                i++;
            }

            if (fsd.ChallengeStatus == FansChallengeData.Status.Ended)
            {
                selected.SetActive(true);
                // An ended row always shows its background, recoloured dark; Clear does not
                // restore this colour.
                selected.GetComponent<Image>().color = new Color32(39,45,57,255);

                // Winning needs strictly more points, so on a tie such as 10 to 10 both factions
                // get the "b" shield.
                SetShield(riders[0].riderNum, fsd.factions[riders[0].idFaction].number, riders[0].points > riders[1].points);
                SetShield(riders[1].riderNum, fsd.factions[riders[1].idFaction].number, riders[1].points > riders[0].points);

                SetPoints(riders[0].points.ToString(), riders[1].points.ToString());

                riders[0].star.SetActive(true);
                riders[1].star.SetActive(true);
            }
            else
            {
                SetShield(riders[0].riderNum, fsd.factions[riders[0].idFaction].number, true);
                SetShield(riders[1].riderNum, fsd.factions[riders[1].idFaction].number, true);

                // Stars show only for an Active challenge; for an Active current slot, the
                // handler's SetPoints call afterwards decides the final star state.
                riders[0].star.SetActive(fsd.ChallengeStatus == FansChallengeData.Status.Active);
                riders[1].star.SetActive(fsd.ChallengeStatus == FansChallengeData.Status.Active);
            }
        }
    }

    void SetShield(Image image, string num, bool win)
    {
        // The sprite path is "Img/Shields/" plus the number, with "b" appended for a non-winner:
        // number "7" losing loads "Img/Shields/7b".
        image.sprite = Resources.Load<Sprite>("Img/Shields/" + num + (win ? "" : "b"));

        // If no sprite exists at that path, the shield image is hidden rather than left empty.
        image.gameObject.SetActive(image.sprite != null);
    }

    public void SetPoints()
    {
        SetPoints(string.Empty, string.Empty);
    }

    public void SetPoints(string pointsFact1, string pointsFact2)
    {
        riders[0].riderPoints.text = pointsFact1;
        riders[1].riderPoints.text = pointsFact2;

        // A star appears only next to a non-empty point value, so SetPoints() hides both.
        riders[0].star.SetActive(!string.IsNullOrEmpty(pointsFact1));
        riders[1].star.SetActive(!string.IsNullOrEmpty(pointsFact2));
    }

    /// <summary>
    /// Resets texts, hides the shields and sets their colours to white, then drops the highlight,
    /// disables the button and hides the "next" tag; stars are left as they were.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < riders.Length; i++)
        {
            riders[i].riderPoints.text = string.Empty;
            riders[i].riderSurname.text = string.Empty;
            riders[i].riderNum.gameObject.SetActive(false);

            var color = Color.white;

            riders[i].riderNum.color = color;
            riders[i].riderSurname.color = color;
            riders[i].riderPoints.color = color;
        }

        selected.SetActive(false);

        button.interactable = false;
        tagNext.SetActive(false);
    }
}
