/*
 * Animates the VIP points bar while points are added. When the level threshold is reached below
 * the top level, it raises the level and passes the remainder to the level-up panel. That panel
 * can call SetPanelNextLevel back, so the cycle repeats until the points run out or the top level
 * is reached. SetPanel and SetPanelNextLevel must set myXp, nextLevelPoints, addPoints and path
 * before the coroutine reads them in StopLerp.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PopUpVipPointsHandler : MonoBehaviour
{
    public Image vipLevelPnl;
    public Image nextLevelPnl;
    public Image barPointsBackgroundPnl;
    public UITextLocalized vipTextLevelPnl;
    public Image barPointsSlidePnl;
    public Image barPointsToAddPnl;

    public UITextLocalized vipPointsPnl;
    public GameObject buttonPopUp;
    public GameObject pnlPopUpNextLv;

    /// <summary>
    /// Each frame this curve is evaluated at the elapsed fraction of the 2-second animation and
    /// used as the lerp factor.
    /// </summary>
    public AnimationCurve animCurve;

    private int myXp;
    private int nextLevelPoints;
    private int addPoints;
    /// <summary>
    /// Last written by SetSpritesPanel: the next level's badge path below the top level, otherwise
    /// the current badge path. It is handed to the level-up panel.
    /// </summary>
    private string path;
    
    private int maxVipLevel;
    
    /// <summary>
    /// With myXp 40, addPoints 30 and nextLevelPoints 100, the target bar is set to 0.7 and the
    /// sliding bar moves from 0.4 toward it. The animation stops on reaching 1, on reaching the
    /// target, or after 2 seconds.
    /// </summary>
    private IEnumerator LerpBar()
    {
        bool lerp = true;
        float timer = 0f;
        float time = 2f;

        float endValueFillAmount = ((float)myXp + addPoints) / nextLevelPoints;
        float startValueFillAmount = (float)myXp / nextLevelPoints;

        barPointsToAddPnl.fillAmount = endValueFillAmount;
        barPointsSlidePnl.fillAmount = startValueFillAmount;
       

        while (lerp)
        {
            timer += Time.deltaTime;
            // The lerp starts from the bar's current value each frame, so the easing compounds
            // rather than following the curve exactly.
            IncrementFillAmount(timer / time, endValueFillAmount);

            if (barPointsSlidePnl.fillAmount >= 1f || barPointsSlidePnl.fillAmount >= endValueFillAmount || timer > time)
            {
                StopLerp();
                lerp = false;
                StopCoroutine("LerpBar");
            }

            yield return null;
        }
    }

    private IEnumerator LerpBarNextLevel()
    {
        bool lerp = true;
        float timer = 0f;
        float time = 2f;

        // The bar starts at zero here, so the target is addPoints alone. For example, 150 points
        // against 100 gives 1.5, and the bar stops once it reaches 1.
        float endValueFillamount = (float)addPoints / nextLevelPoints;
        barPointsToAddPnl.fillAmount = endValueFillamount;
        barPointsSlidePnl.fillAmount = 0;

        while (lerp)
        {
            timer += Time.deltaTime;
            IncrementFillAmount(timer / time, endValueFillamount);

            if (barPointsSlidePnl.fillAmount >= 1f || barPointsSlidePnl.fillAmount >= endValueFillamount || timer > time)
            {
                StopLerp();
                lerp = false;
                StopCoroutine("LerpBarNextLevel");
            }

            yield return null;
        }
    }

    /// <summary>
    /// StopLerp commits the points once per animation. With myXp 80, addPoints 50 and a threshold
    /// of 100, myXp becomes 130, the level rises, and the level-up panel receives 30. In this
    /// branch nothing is saved here; otherwise the XP and level are saved and the close button is
    /// shown.
    /// </summary>
    private void StopLerp()
    {
        myXp = myXp + addPoints;
        PlayerData.Instance.vipPlayerData.VipXP = myXp;

        if (myXp >= nextLevelPoints && PlayerData.Instance.vipPlayerData.VipLevel < VipBonusData.objectList.Values.Count)
        {
            PlayerData.Instance.vipPlayerData.VipLevel++;
            // The threshold pays for the level: only the remainder is kept.
            PlayerData.Instance.vipPlayerData.VipXP = myXp - nextLevelPoints;
            OpenPopUpNextLevel(path);

        }
        else
        {
            string vipLevel = PlayerData.Instance.vipPlayerData.VipLevel.ToString();
            
            Dictionary<string, string> dataToChange = new Dictionary<string, string>()
            {
                {"vipXP",myXp.ToString()},
                {"vipLevel",vipLevel}
            };

            PlayfabManager.Instance.savePlayerData(dataToChange);
            buttonPopUp.SetActive(true);

        }
    }

    private void IncrementFillAmount(float value, float endValueFillAmount)
    {
        // The test is strictly greater: an exact hit on the threshold goes to the else branch,
        // where the target is already 1.
        if (myXp + addPoints > nextLevelPoints)
        {
            barPointsSlidePnl.fillAmount = Mathf.Lerp(barPointsSlidePnl.fillAmount, 1f, animCurve.Evaluate(value));
        }
        else
        {
            barPointsSlidePnl.fillAmount = Mathf.Lerp(barPointsSlidePnl.fillAmount, endValueFillAmount, animCurve.Evaluate(value));
        }
    }

    /// <summary>
    /// The level data whose id matches the current VipLevel supplies the name, the threshold and
    /// the sprites. myXp starts from the stored XP.
    /// </summary>
    public void SetPanel(int vipPointsToAdd)
    {
        if (maxVipLevel == 0)
        {
            maxVipLevel = GetMaxVipLevel();
        }

        this.gameObject.SetActive(true);
        buttonPopUp.SetActive(false);

        addPoints = vipPointsToAdd;
        vipPointsPnl.loc_Text = "+ " +  addPoints + " VIP POINTS";
        
        foreach (VipBonusData item in VipBonusData.objectList.Values)
        {
            if (item.id == PlayerData.Instance.vipPlayerData.VipLevel.ToString())
            {
                vipTextLevelPnl.loc_Text = item.name;

                SetSpritesPanel();

                nextLevelPoints = item.vip_point_levelup;
                myXp = PlayerData.Instance.vipPlayerData.VipXP;
            }

        }

        SetButtonListener(vipPointsToAdd);

        StartCoroutine("LerpBar");
    }

    public void SetPanelNextLevel(int vipPointsToAdd)
    {
        if(maxVipLevel == 0)
        {
            maxVipLevel = GetMaxVipLevel();
        }

        this.gameObject.SetActive(true);
        buttonPopUp.SetActive(false);

        foreach (VipBonusData item in VipBonusData.objectList.Values)
        {
            if (item.id == PlayerData.Instance.vipPlayerData.VipLevel.ToString())
            {
                vipTextLevelPnl.loc_Text = item.name;

                SetSpritesPanel();
    
                nextLevelPoints = item.vip_point_levelup;
                // This starts at zero because the remainder carried over from the previous level
                // arrives as vipPointsToAdd.
                myXp = 0;
            }

        }

        addPoints = vipPointsToAdd;
        vipPointsPnl.loc_Text = "+ " + addPoints + " VIP POINTS";

        SetButtonListener(vipPointsToAdd);

        StartCoroutine("LerpBarNextLevel");
    }

    /// <summary>
    /// Counts the entries in the VIP level table one by one.
    /// </summary>
    private int GetMaxVipLevel()
    {
        int maxLevel = 0;

        foreach (VipBonusData item in VipBonusData.objectList.Values)
        {
            maxLevel++;
        }

        return maxLevel;
    }

    private void SetSpritesPanel()
    {
        path = "Img/VIP Badges/" + VipBonusData.objectList[PlayerData.Instance.vipPlayerData.VipLevel.ToString()].icon;
        vipLevelPnl.sprite = Resources.Load<Sprite>(path);

        // A next-level badge exists only below the top level, where level + 1 is still a key. At
        // the top level the next-badge image is disabled.
        if (PlayerData.Instance.vipPlayerData.VipLevel < VipBonusData.objectList.Values.Count)
        {
            path = "Img/VIP Badges/" + VipBonusData.objectList[(PlayerData.Instance.vipPlayerData.VipLevel + 1).ToString()].icon;
            nextLevelPnl.sprite = Resources.Load<Sprite>(path);
        }
        else
        {
            nextLevelPnl.enabled = false;
        }
    }

    private void SetButtonListener(int vipPointsToAdd)
    {
        // When the points reach the threshold below the top level no close listener is set, because
        // StopLerp opens the level-up panel instead of showing the button.
        if(myXp + vipPointsToAdd < nextLevelPoints || PlayerData.Instance.vipPlayerData.VipLevel >= VipBonusData.objectList.Values.Count)
        {
            buttonPopUp.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonPopUp.GetComponent<Button>().onClick.AddListener(() => ClosePanel());
        }
    }

    private void OpenPopUpNextLevel(string nextLevelPathSprite)
    {
        this.gameObject.SetActive(false);
        pnlPopUpNextLv.SetActive(true);
        // The remainder above the threshold, computed from the myXp that StopLerp has already
        // raised, is the amount the next level starts with.
        pnlPopUpNextLv.GetComponent<PopUpVipLevelUpHandler>().SetPanel(nextLevelPathSprite,myXp - nextLevelPoints);
    }

    private void ClosePanel()
    {
        this.gameObject.SetActive(false);
    }
}
