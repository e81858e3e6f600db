/*
 * Fills one shared store pop-up in one of three modes: store purchase, card reveal or reward. It
 * writes only the UI fields that are assigned, then rebinds the single button so a click runs the
 * action of the latest mode. That action opens a crate, opens the VIP points panel, or starts a
 * coroutine that turns the spawned cards one after another before hiding the panel. Card mode
 * keeps its spawned cards in listCardsObj, which the coroutine reads and the next SetPopUpCards
 * call destroys.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PopUpStoreHandler : MonoBehaviour
{
    public UITextLocalized titlePopUpStorePnl;
    public Image iconPopUpStorePnl;
    public UITextLocalized vipPointsPopUpStorePnl;
    public UITextLocalized riderNamePnl;
    public UITextLocalized bikeModelPnl;
    public UITextLocalized bikeLevelPnl;
    public GameObject buttonPopUpPnl;

    public GameObject popUpVipPointsPnl;

    #region Upgrade parte
    public GameObject CardUpgrade;
    public GameObject CardParent;
    public float speedAutomaticRotationCard;
    public float timeRotationNextCard;
    /// <summary>
    /// Cards spawned by the last SetPopUpCards call. It stays null until the first call, and each
    /// later call destroys and clears the previous cards before adding new ones.
    /// </summary>
    private List<GameObject> listCardsObj;
    #endregion
    
    /// <summary>
    /// Each optional field is written only when its reference is assigned. A non-empty bikeModel
    /// makes the button open a crate, and an empty one makes it grant VIP points.
    /// </summary>
    public void SetPopUpStore(string titlePanel, string iconBundle, string iconName, string riderName, string bikeModel, int bikeLv, int vipPointsPopUpStore)
    {
        if (titlePopUpStorePnl)
        {
            titlePopUpStorePnl.loc_Text = titlePanel;
            titlePopUpStorePnl.color = ColorSchemeHandler.Instance.Title_Text;
        }

        if (iconPopUpStorePnl)
        {
            iconPopUpStorePnl.sprite = AssetBundleManager.GetAsset<Sprite>(iconBundle, iconName, true);
        }

        if (riderNamePnl)
        {
            riderNamePnl.loc_Text = riderName;
        }
        if (bikeModelPnl)
        {
            bikeModelPnl.loc_Text = bikeModel;
        }
        if (bikeLevelPnl)
        {
            bikeLevelPnl.loc_Text = bikeLv.ToString();
        }

        if (vipPointsPopUpStorePnl)
        {
            // For example, 50 gives "+ 50 VIP POINTS " with a trailing space, while zero clears
            // the text instead of showing "+ 0".
            if (vipPointsPopUpStore != 0)
            {
                vipPointsPopUpStorePnl.loc_Text = "+ " + vipPointsPopUpStore + " VIP POINTS ";
            }
            else
            {
                vipPointsPopUpStorePnl.loc_Text = string.Empty;
            }
        }

        if(buttonPopUpPnl)
        {
            // Clearing first matters because the panel is reused, and without it each call would
            // stack another action on the same button.
            buttonPopUpPnl.GetComponent<Button>().onClick.RemoveAllListeners();

            //Apertura della cassa con annessa bici
            if (!string.IsNullOrEmpty(bikeModel))
            {
                string crateIcon = "Crate";

                // iconName must contain a '0' or iconParts[1] throws. Only the text between the
                // first and second '0' is kept: "Bike07" splits into "Bike" and "7", giving
                // "Crate07".
                string[] iconParts = iconName.Split('0');
                string crateNumber = iconParts[1];

                crateIcon = crateIcon + "0" + crateNumber;

                // This object is activated while the panel is being set up, not when the button is
                // clicked.
                LoadPlayerMenuBike.Instance.gameObject.SetActive(true);

                // The lambda captures this call's bikeModel and crateIcon, so a later call cannot
                // change what this listener opens.
                buttonPopUpPnl.GetComponent<Button>().onClick.AddListener(() => ActiveOpenCrate(bikeModel, crateIcon));
            }
            else
            {
                buttonPopUpPnl.GetComponent<Button>().onClick.AddListener(() => ActivePopUpVipPoints(vipPointsPopUpStore));
            }
        }
        
    }

    /// <summary>
    /// Cards from an earlier call are destroyed before the new ones are built, so only the current
    /// list is shown and rotated.
    /// </summary>
    public void SetPopUpCards(string titlePanel, List<CardData> listCard)
    {
        if (listCardsObj != null)
        {
            for(int i = 0; i< listCardsObj.Count; i++)
            {
                Destroy(listCardsObj[i]);
            }
            listCardsObj.Clear();
        }
        else
        {
            listCardsObj = new List<GameObject>();
        }

        if (titlePopUpStorePnl)
        {
            titlePopUpStorePnl.loc_Text = titlePanel;
            titlePopUpStorePnl.color = ColorSchemeHandler.Instance.Title_Text;
        }

        if (listCard.Count != 0)
        {
            // The grid's constraint count never drops below 7: 3 cards give 7, while 10 cards give
            // 10.
            if (listCard.Count <= 7)
            {
                CardParent.GetComponent<GridLayoutGroup>().constraintCount = 7; ;
            }
            else
            {
                CardParent.GetComponent<GridLayoutGroup>().constraintCount = listCard.Count;
            }

            for (int i = 0; i < listCard.Count; i++)
            {
                string pathIcon = "Img/Pulsanti/Bike/" + listCard[i].icon;

                // The prefab is loaded from Resources and instantiated once per card. Passing
                // false to SetParent keeps the prefab's own local layout under CardParent.
                GameObject card = Instantiate(Resources.Load("Prefab/UI/CardUpgrade")) as GameObject;
                card.GetComponent<RectTransform>().SetParent(CardParent.transform, false);
                card.GetComponent<NewCardAnimationHandler>().SetObj(pathIcon);
                listCardsObj.Add(card);
            }
        }

        if (buttonPopUpPnl)
        {
            buttonPopUpPnl.GetComponent<Button>().onClick.RemoveAllListeners();
            // The listener holds the same list object as the field, so it rotates the cards
            // present when it is clicked.
            buttonPopUpPnl.GetComponent<Button>().onClick.AddListener(() => ActiveAutoRotationCards(listCardsObj));
        }
    }
    /// <summary>
    /// Unlike the other modes, this one leaves the title color alone, and it shows the money amount
    /// in the VIP points text field. The VIP points are applied only through the button.
    /// </summary>
    public void SetPopUpReward(string titlePanel, string iconName, int money, int vipPointsPopUpStore)
    {
        if (titlePopUpStorePnl)
        {
            titlePopUpStorePnl.loc_Text = titlePanel;
        }

        if (iconPopUpStorePnl)
        {
            if (!string.IsNullOrEmpty(iconName))
            {
                iconPopUpStorePnl.sprite = AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, iconName, true);
            }
            else
            {
                // An empty or null iconName clears the sprite, so the icon from a previous mode
                // does not stay on screen.
                iconPopUpStorePnl.sprite = null;
            }
        }

        if (vipPointsPopUpStorePnl)
        {
            if (money != 0)
            {
                vipPointsPopUpStorePnl.loc_Text = money.ToString();
            }
            else
            {
                vipPointsPopUpStorePnl.loc_Text = string.Empty;
            }
        }

        if (buttonPopUpPnl)
        {
            buttonPopUpPnl.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonPopUpPnl.GetComponent<Button>().onClick.AddListener(() => ActivePopUpVipPoints(vipPointsPopUpStore));
        }
    }
    
    /// <summary>
    /// The money display is refreshed and this panel is hidden on every click. Only a positive
    /// amount opens the VIP points panel, while zero or a negative amount simply closes.
    /// </summary>
    private void ActivePopUpVipPoints(int vipPointsToAdd)
    {
        PlayerData.updateMoney();

        AudioManager.playEffect("Click_collect");

        if (vipPointsToAdd > 0)
        {
            gameObject.SetActive(false);
            popUpVipPointsPnl.SetActive(true);
            popUpVipPointsPnl.GetComponent<PopUpVipPointsHandler>().SetPanel(vipPointsToAdd);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void ActiveAutoRotationCards(List<GameObject> cards)
    {
        AudioManager.playEffect("Click_collect");
        listCardsObj = cards;
        // The coroutine is started by its name as a string.
        StartCoroutine("StartRotationWithTimer");
    }

    private void ActiveOpenCrate(string idBike, string crateId)
    {
        AudioManager.playEffect("Click_collect");
        gameObject.SetActive(false);
        CrateOpenHandler.Set(idBike, crateId, null);
    }

    /// <summary>
    /// The timer is never reset, and timeToRotate grows by one interval for each card started, so
    /// card n starts at about n intervals. With an interval of 0.5, card 0 starts at 0, card 1 once
    /// the timer passes 0.5, and card 2 once it passes 1.0. Cards already rotating are skipped with
    /// no wait. The last started card still gets a full wait before the panel is hidden.
    /// </summary>
    private IEnumerator StartRotationWithTimer()
    {
        float timer = 0.0f;
        float timeToRotate = timeRotationNextCard;

        for (int i = 0; i < listCardsObj.Count; i++)
        {
            if (!listCardsObj[i].GetComponent<NewCardAnimationHandler>().rotation)
            {
                listCardsObj[i].GetComponent<NewCardAnimationHandler>().StartAnim(speedAutomaticRotationCard);
                while (timer <= timeToRotate)
                {
                    timer += Time.deltaTime;
                    yield return null;
                }
                timeToRotate += timeRotationNextCard;
            }
        }

        this.gameObject.SetActive(false);
    }
}
