using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Touch buttons of the player (throttle, whip, boost) and the same inputs for the opponent, given by its
    /// BikeSequencer. Each throttle change is judged by the bike (CheckPostPlayerBonuses) and the player's inputs are
    /// logged by the race controller.
    /// </summary>
    public class ButtonsController : MonoBehaviour
    {
        public GameObject accButton;
        public GameObject whipButton;
        public GameObject boostButton;

        /// <summary>
        /// Down and up flags make repeated presses or releases no-ops, so each change is logged
        /// once.
        /// </summary>
        public bool IsAccDown, IsWhipDown, IsBoostDown;
        public bool IsOpponentAccDown, IsOpponentWhipDown, IsOpponentBoostDown;
        public float LastAccUpTime, LastAccDownTime;
        public float LastOpponentAccUpTime, LastOpponentAccDownTime;

        private bool whipAvailable;
        private bool hidden;

        private RaceControlHub Hub { get { return Singleton<RaceControlHub>.Instance; } }

        public void AccDown()
        {
            // Once HideButtons has run, every player input is ignored.
            if (hidden || IsAccDown) return;
            IsAccDown = true;
            LastAccDownTime = Time.time;
            PlayerInput("ad");
        }

        public void AccUp()
        {
            if (hidden || !IsAccDown) return;
            IsAccDown = false;
            LastAccUpTime = Time.time;
            PlayerInput("au");
        }

        public void WhipDown()
        {
            // The whip can only be pressed while UpdateButtons has made it available.
            if (hidden || IsWhipDown || !whipAvailable) return;
            IsWhipDown = true;
            PlayerInput("wd");
        }

        public void WhipUp()
        {
            if (hidden || !IsWhipDown) return;
            IsWhipDown = false;
            PlayerInput("wu");
        }

        public void BoostDown()
        {
            if (hidden || IsBoostDown) return;
            IsBoostDown = true;
            PlayerInput("bd");
        }

        public void BoostUp()
        {
            if (hidden || !IsBoostDown) return;
            IsBoostDown = false;
            PlayerInput("bu");
        }

        private void PlayerInput(string evt)
        {
            // Every player input is logged; only throttle changes are judged for bonuses.
            Hub.RaceCtrl.AddEvent(evt);
            if (evt == "ad" || evt == "au")
            {
                Hub.PlayerCtrl.CheckPostPlayerBonuses(evt);
            }
        }

        /// <summary>
        /// An input of the opponent (same codes as the player's event log).
        /// </summary>
        public void OpponentInput(string evt)
        {
            switch (evt)
            {
                case "ad":
                    // A repeated "ad" or "au" is dropped, so timestamps and bonus checks happen
                    // only on real changes.
                    if (IsOpponentAccDown) return;
                    IsOpponentAccDown = true;
                    LastOpponentAccDownTime = Time.time;
                    break;
                case "au":
                    if (!IsOpponentAccDown) return;
                    IsOpponentAccDown = false;
                    LastOpponentAccUpTime = Time.time;
                    break;
                // Opponent whip and boost only set flags and return before the bonus check.
                case "wd": IsOpponentWhipDown = true; return;
                case "wu": IsOpponentWhipDown = false; return;
                case "bd": IsOpponentBoostDown = true; return;
                case "bu": IsOpponentBoostDown = false; return;
                // Unknown codes are ignored.
                default: return;
            }
            Hub.OpponentCtrl.CheckPostPlayerBonuses(evt);
        }

        /// <summary>
        /// The whip button is shown on jumps and bumps.
        /// </summary>
        public void UpdateButtons(TrackSectionType sectionType)
        {
            whipAvailable = sectionType == TrackSectionType.JumpStart || sectionType == TrackSectionType.JumpMiddel || sectionType == TrackSectionType.Bumps;
            // Leaving a whip section releases a held whip, which logs "wu".
            if (!whipAvailable) WhipUp();
            if (whipButton) whipButton.SetActive(whipAvailable && !hidden);
            Debug.Log("[BUTTONS CONTROLLER] Section " + sectionType + (whipAvailable ? ": whip available." : "."));
        }

        public void HideButtons()
        {
            hidden = true;
            // Flags are cleared without logging releases or checking bonuses. Later Up calls
            // return early because hidden is set.
            IsAccDown = IsWhipDown = IsBoostDown = false;
            if (accButton) accButton.SetActive(false);
            if (whipButton) whipButton.SetActive(false);
            if (boostButton) boostButton.SetActive(false);
        }
    }
}
