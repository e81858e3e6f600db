/*
 * Fills a two-sided multiplayer category card and flips it between front and back. InitializeBtn
 * copies the category into labels and icons, and shows the lock overlay with the required level
 * when the player is below it. ChangeAnim and ChangeAnimReverse swap the visible face, play the
 * next rotation clip and rebind the button. After the card turns to the back, a click turns it
 * forward again; after it returns to the front, a click starts matchmaking through
 * MultiplayerMenuHandler.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerPefabHandler : MonoBehaviour
{
    public Image imgIcon;
    public UITextLocalized title;
    public Text reward;
    public Image betCurrImage;
    public Image rewCurrImage;
    public Text bet;
    public Text BikeCattegory, BikeLevel;
    public Text rule;
    public CurrencyType curType;
    public MultiplayerCategoryData Data;
    public GameObject Block;
    public Text PlayerLevel;
    public GameObject Front, Back;

    public void InitializeBtn(MultiplayerCategoryData _Data)
    {
        Data = _Data;

        // Equal levels unlock the card; the lock shows only when the player level is lower than
        // playerlvl.
        if (PlayerData.Instance.level >= Data.playerlvl)
        {
            Block.SetActive(false);
        }
        else
        {
            Block.SetActive(true);
            PlayerLevel.text = Data.playerlvl.ToString();
        }

        bet.text = LocalizedString.GetText("lbl_bet") + " " + Data.bet.ToString();
        // The title gets a localisation key, not display text.
        title.loc_Text = "lbl_reward";
        reward.text = "+" + Data.reward.ToString();
        BikeCattegory.text = Data.category;

        rewCurrImage.sprite = UtilClass.GetCurrencySprite(Data.rewCurType);
        betCurrImage.sprite = UtilClass.GetCurrencySprite(Data.betCurType);
        imgIcon.sprite = Resources.Load<Sprite>("Img/Pulsanti/Multiplayer/" + Data.icon);
    }
    public void StartAnim()
    {
        Debug.Log("lol");
        AudioManager.playEffect("Rotate_Card");
        gameObject.GetComponent<Animation>().Play("MultiplayerCardRotate");

    }

    public void ChangeAnim()
    {
        Back.SetActive(true);
        Front.SetActive(false);

        gameObject.GetComponent<Animation>().Play("MultiplayerCardRotateBack");

        // Removing all listeners first keeps exactly one click action bound while the back face
        // shows.
        gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        gameObject.GetComponent<Button>().onClick.AddListener(() => { StartAnimRevers(); });
    }

    public void StartAnimRevers()
    {
        AudioManager.playEffect("Rotate_Card");
        gameObject.GetComponent<Animation>().Play("MultiplayerCardRotateBackReverse");
    }

    public void ChangeAnimReverse()
    {
        Back.SetActive(false);
        Front.SetActive(true);

        gameObject.GetComponent<Animation>().Play("MultiplayerCardRotateReverse");
        gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        // The listener captures this card and reads Data at click time, so InitializeBtn must have
        // run.
        gameObject.GetComponent<Button>().onClick.AddListener(() => { MultiplayerMenuHandler.Instance.MultiplayerBtnClick(Data); });
    }

}
