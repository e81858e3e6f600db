/*
 * Shows the VIP level-up panel. Its button either hands the leftover points to the VIP points
 * panel for the next level or saves the current VIP XP and level and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PopUpVipLevelUpHandler : MonoBehaviour
{
    public UITextLocalized titlePnl;
    public UITextLocalized textPnl;
    public Image vipLevelPnl;

    public GameObject buttonPnl;
    public GameObject popUpVipPointsPnl;

    /// <summary>
    /// The sprite is loaded from Resources by the given path. A nonzero pointToAdd chains on to the
    /// points panel, and zero ends the sequence with a save.
    /// </summary>
    public void SetPanel(string nextLevelPathSprite, int pointToAdd)
    {
        titlePnl.color = ColorSchemeHandler.Instance.Title_Text;
        vipLevelPnl.sprite = Resources.Load<Sprite>(nextLevelPathSprite);

        buttonPnl.GetComponent<Button>().onClick.RemoveAllListeners();

        if (pointToAdd != 0)
        {
            buttonPnl.GetComponent<Button>().onClick.AddListener(() => ActivePopUpVipPoints(pointToAdd));
        }
        else
        {
            buttonPnl.GetComponent<Button>().onClick.AddListener(() => ClosePanel());
        }
    }

    private void ClosePanel()
    {
        // Both values are saved as strings, since savePlayerData takes a string-to-string
        // dictionary.
        string newVipXP = PlayerData.Instance.vipPlayerData.VipXP.ToString();
        string newVipLevel = PlayerData.Instance.vipPlayerData.VipLevel.ToString();

        Dictionary<string, string> dataToChange = new Dictionary<string, string>()
        {
            {"vipXP",newVipXP},
            {"vipLevel",newVipLevel}
        };

        PlayfabManager.Instance.savePlayerData(dataToChange);

        this.gameObject.SetActive(false);
    }

    private void ActivePopUpVipPoints(int vipPointsToAdd)
    {
        this.gameObject.SetActive(false);
        popUpVipPointsPnl.SetActive(true);
        // SetPanelNextLevel starts the bar from zero and treats these points as the whole amount
        // to add.
        popUpVipPointsPnl.GetComponent<PopUpVipPointsHandler>().SetPanelNextLevel(vipPointsToAdd);
    }
}
