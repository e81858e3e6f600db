/*
 * Builds the VIP panel each time it is enabled. It counts the tiers in VipBonusData.objectList,
 * fills the top bar with the player's tier, points and progress toward the next tier, then
 * rebuilds a comparison grid below. The grid is rebuilt from scratch: cells tracked in
 * upBarVipList and gridVipList are destroyed before new ones are spawned from Resources prefabs.
 * Each grid row is a label cell followed by one cell per tier, and the player's column is found by
 * matching a 1-based counter over the enumeration against VipLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
public class VipPanelHandler : MonoBehaviour
{
    #region barVip
    public UITextLocalized nameTierLbl, nameTier;
    public Image iconTier;
    
    public UITextLocalized actualPointsLbl, actualPoints;
    public Image barPointsBackground;
    public Image barPointsSlide;
    public UITextLocalized nextTierPointsLbl,nextTierPoints;
    public Image iconNextTier;
    public UITextLocalized nextTierName;
    #endregion

    /// <summary>
    /// Number of entries in VipBonusData.objectList. It is set in OnEnable before CreateVipPlayer,
    /// which compares VipLevel against it to decide whether a next tier exists.
    /// </summary>
    private int maxVipLevel;

    #region grid
    /// <summary>
    /// Header-row and bonus-row cells spawned by the last refresh. Both are null until the first
    /// RefreshGrid, and the delete methods check for that before destroying anything.
    /// </summary>
    private List<GameObject> upBarVipList;
    private List<GameObject> gridVipList; 

    public GameObject upBar;
    public GameObject centralGridVip;
    #endregion
    /// <summary>
    /// Runs on every enable, so reopening the panel recomputes the bar and rebuilds the grid from
    /// the player's current data. maxVipLevel must be set first because CreateVipPlayer reads it.
    /// </summary>
    void OnEnable()
    {
        maxVipLevel = GetMaxVipLevel();

        CreateVipPlayer();
        RefreshGrid();
    }

    private void CreateVipPlayer()
    {
        // Both stay 0 unless some tier id equals the player's VipLevel as a string. In that case
        // they take that tier's level-up threshold and the player's XP.
        float levelUpXp = 0;
        float vipXp=0;
        foreach (var info in VipBonusData.objectList.Values)
        {

            // Ids are compared as strings, so VipLevel 3 matches only an entry whose id is "3".
            if (info.id == PlayerData.Instance.vipPlayerData.VipLevel.ToString())
            {
                
                nameTier.color = ColorSchemeHandler.Instance.Vips_Text;
                nameTier.loc_Text = info.name;

                string badgePath = "Img/VIP Badges/" + VipBonusData.objectList[PlayerData.Instance.vipPlayerData.VipLevel.ToString()].icon;
                iconTier.sprite = Resources.Load<Sprite>(badgePath);


                // Below the top tier, the remaining points are the current tier's threshold minus
                // current XP; a threshold of 300 with 250 XP shows 50. The next badge and name
                // come from the entry keyed VipLevel + 1.
                if (PlayerData.Instance.vipPlayerData.VipLevel < maxVipLevel)
                {
                    nextTierPoints.loc_Text = (info.vip_point_levelup - PlayerData.Instance.vipPlayerData.VipXP).ToString();
                    nextTierPoints.color = ColorSchemeHandler.Instance.Vips_Text;

                    badgePath = "Img/VIP Badges/" + VipBonusData.objectList[(PlayerData.Instance.vipPlayerData.VipLevel+1).ToString()].icon;
                    iconNextTier.sprite = Resources.Load<Sprite>(badgePath);

                    levelUpXp = info.vip_point_levelup;
                    nextTierName.loc_Text = VipBonusData.objectList[(PlayerData.Instance.vipPlayerData.VipLevel + 1).ToString()].name;
                }
                else
                {
                    // At the top tier there is no next tier to look up, so its icon is hidden and
                    // the next-tier texts are emptied. levelUpXp still takes the current threshold
                    // for the bar.
                    levelUpXp = info.vip_point_levelup;
                    iconNextTier.enabled = false;
                    nextTierPoints.loc_Text = string.Empty;
                    nextTierPointsLbl.loc_Text = string.Empty;
                    nextTierName.loc_Text = string.Empty;
                }

                vipXp = PlayerData.Instance.vipPlayerData.VipXP;

            }
            
            actualPoints.loc_Text = PlayerData.Instance.vipPlayerData.VipXP.ToString();
            actualPoints.color = ColorSchemeHandler.Instance.Vips_Text;

           
        }
        // Each pass overwrites fillAmount, so the value kept is the one written for the last tier
        // in enumeration order. For VipLevel 2 or higher, an entry with id "1" subtracts tier 1's
        // threshold first. With tier 1 at 100, levelUpXp 300 and 250 XP, that gives (250 - 100) /
        // 300 = 0.5, while the plain ratio would be 250 / 300 ≈ 0.83.
        foreach (var info in VipBonusData.objectList.Values)
        {
            if( PlayerData.Instance.vipPlayerData.VipLevel - 1 >0)
            {
                if (info.id == "1")
                {
                    barPointsSlide.fillAmount = (vipXp - info.vip_point_levelup) / levelUpXp;
                    continue;
                }
            }
            barPointsSlide.fillAmount =  (vipXp) / levelUpXp;
            
        }
    }

    /// <summary>
    /// Counts the tiers by enumerating them. Using this count as the highest level assumes ids run
    /// from 1 to the count, which the VipLevel + 1 lookups in CreateVipPlayer also rely on.
    /// </summary>
    private int GetMaxVipLevel()
    {
        int tierCount = 0;

        foreach (var info in VipBonusData.objectList.Values)
        {
            tierCount++;
        }

        return tierCount;
    }
    /// <summary>
    /// Order matters here. Old cells are destroyed and the lists recreated before any Create call
    /// adds to them, and the column count is set before spawning. A GridLayoutGroup places children
    /// in sibling order, so the bonus rows appear top to bottom in the order they are created.
    /// </summary>
    private void RefreshGrid()
    {
        DeleteUpVipBarList();
        DeleteGridVipList();

        upBarVipList = new List<GameObject>();
        gridVipList = new List<GameObject>();

        SetWidthGrid();

        CreateUpBar();
        CreateRowBonusFree();
        CreateRowBonusVideo();
        CreateRowBonusVideoEnergy();
    }

    private void DeleteUpVipBarList()
    {
        if (upBarVipList == null) return;
        // Destroy removes each object at the end of the current frame. The list is then cleared so
        // the next refresh does not try to destroy the same cells again.
        for (int indice = 0; indice < upBarVipList.Count; indice++)
        {
            Destroy(upBarVipList[indice].gameObject);
        }
        upBarVipList.Clear();
    }

    private void DeleteGridVipList()
    {
        if (gridVipList == null) return;
        // Same pattern as DeleteUpVipBarList, applied to the label and value cells of the bonus
        // rows.
        for (int indice = 0; indice < gridVipList.Count; indice++)
        {
            Destroy(gridVipList[indice].gameObject);
        }
        gridVipList.Clear();
    }

    private void SetWidthGrid()
    {
        // Starts at 1 for the label column on the left of each row, so 5 tiers give a constraint
        // of 6. constraintCount applies only when the group's constraint mode is a fixed count.
        int columnCount = 1;
        foreach (var info in VipBonusData.objectList.Values)
        {
            columnCount++;
        }

        upBar.GetComponent<GridLayoutGroup>().constraintCount = columnCount;
        centralGridVip.GetComponent<GridLayoutGroup>().constraintCount = columnCount;
    }

    private void CreateUpBar()
    {
        int position = 0;
        bool bonusFreeBar=false;
        GameObject obj;
        GameObject iconVipGrid;
        foreach (var info in VipBonusData.objectList.Values)
        {
            // The free-bonus icon is spawned once, before the first tier icon. It fills the
            // header's label column so the tier icons line up above the bonus-row values.
            if (!bonusFreeBar)
            {
                obj = Instantiate(Resources.Load("Prefab/Store/Vip/IconFreeGrid")) as GameObject;
                obj.GetComponent<RectTransform>().SetParent(upBar.transform, false);
                upBarVipList.Add(obj);
                bonusFreeBar = true;
            }
            iconVipGrid = Instantiate(Resources.Load("Prefab/Store/Vip/IconVipGrid")) as GameObject;
            iconVipGrid.GetComponent<RectTransform>().SetParent(upBar.transform, false);
            upBarVipList.Add(iconVipGrid);
            position++;

            bool myLevel = false;
            // The path is relative to a Resources folder; SetPrefabIconVipGrid performs the load.
            string badgePath = "Img/VIP Badges/" + info.icon;
            
            // position counts 1-based through the enumeration, not by tier id. The highlight
            // therefore relies on the dictionary enumerating in level order.
            if(position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
               
            }

            iconVipGrid.GetComponent<TextVipGridPrefab>().SetPrefabIconVipGrid(badgePath, info.name, myLevel);
        }
    }

    private void CreateRowBonusSoft()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusSoft")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid(info.bonus_inappsoft.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }

    private void CreateRowBonusHard()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusHard")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid(info.bonus_inapphard.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }

    private void CreateRowBonusXp()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusXp")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid(info.bonus_xp.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }

    private void CreateRowBonusPoint()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusPoint")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid(info.bonus_vip_point.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }

    /// <summary>
    /// Spawns one label prefab and then one text cell per tier, giving tiers + 1 cells to match the
    /// column count from SetWidthGrid. Values are shown with a "+" prefix.
    /// </summary>
    private void CreateRowBonusFree()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusFree")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            // With VipLevel 2, the second cell spawned in this row gets the yellow text and tinted
            // background. A VipLevel of 0 highlights no cell.
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid( "+" + info.bonus_free_coins.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }

    /// <summary>
    /// Uses the same label-then-cells layout as CreateRowBonusFree and shows each tier's
    /// bonus_video value.
    /// </summary>
    private void CreateRowBonusVideo()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusVideoCoins")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid(  "+" + info.bonus_video.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }

    /// <summary>
    /// Last row in the grid. It shows each tier's bonus_energy with the same label-then-cells
    /// layout and 1-based highlight.
    /// </summary>
    private void CreateRowBonusVideoEnergy()
    {
        int position = 0;
        GameObject obj = Instantiate(Resources.Load("Prefab/Store/Vip/BonusVideoEnergy")) as GameObject;
        obj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
        gridVipList.Add(obj);

        foreach (var info in VipBonusData.objectList.Values)
        {
            GameObject textVipObj = Instantiate(Resources.Load("Prefab/Store/Vip/TextVipGrid")) as GameObject;
            textVipObj.GetComponent<RectTransform>().SetParent(centralGridVip.transform, false);
            position++;
            bool myLevel = false;
            if (position == PlayerData.Instance.vipPlayerData.VipLevel)
            {
                myLevel = true;
            }
            textVipObj.GetComponent<TextVipGridPrefab>().SetPrefabTextVipGrid("+" + info.bonus_energy.ToString(), myLevel);
            gridVipList.Add(textVipObj);
        }
    }
}
