/*
 * Fills a category button in the multiplayer list from its data and the tier number given by the
 * menu, locking it when the player's level is below the requirement.
 */
using UnityEngine;
using UnityEngine.UI;

public class MutiplayerButtonPrefabHandler : MonoBehaviour
{
	public Image Icon;
    public Text lbl_tier;
    public Text lbl_reward;
    public Text lbl_fee;
    public Text lbl_rule;
    public Text lbl_name;
    public GameObject Block;
    public Text PlayerLevel;

    public MultiplayerCategoryData Data;

    public void InitializeBtn(MultiplayerCategoryData _Data, int tier)
    {
        Data = _Data;

        if (PlayerData.Instance.level >= Data.playerlvl)
        {
            Block.SetActive(false);
        }
        else
        {
            Block.SetActive(true);
            PlayerLevel.text = Data.playerlvl.ToString();
        }
		Icon.sprite = Resources.Load<Sprite>("Img/Pulsanti/Multiplayer/"+Data.icon);
        // The zero is prepended as text: tier 3 shows "03", tier 12 shows "012".
        lbl_tier.text = LocalizedString.GetText("lbl_tier") + "0" + tier;
        // "0,0" keeps at least two digits with the current culture's group separator: 1500 gives
        // "1,500" in an English culture, and 5 gives "05".
        lbl_reward.text = Data.reward.ToString("0,0", System.Globalization.CultureInfo.CurrentCulture);
        lbl_fee.text = LocalizedString.GetText("lbl_entry_fee") + " " + Data.bet.ToString("0,0", System.Globalization.CultureInfo.CurrentCulture);
        lbl_name.text = Data.title;
        lbl_rule.text = Data.category + " " + LocalizedString.GetText("lbl_only");
    }
}
