/*
 * Drives one crate shop button. SetPrefab fills the icon, localized name, price and currency
 * sprite and keeps the popup, and the info button writes the crate's drop odds into that popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class btnCrateHandler : MonoBehaviour {
    public Image Icon;
    public UITextLocalized Price;
    public Text Name;
    public Image Currency;

    private BikeShopData CrateData;
    private GameObject PopUp;

    public void SetPrefab(BikeShopData _CrateData, GameObject popUp)
    {
        PopUp = popUp;
        CrateData = _CrateData;
        Icon.sprite = AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleShopSprite, CrateData.icon);
        Name.text = LocalizedString.GetText(CrateData.name);
        Price.loc_Text = CrateData.quantity.ToString();
        Currency.sprite = UtilClass.GetCurrencySprite(CrateData.currency_type);
    }

    public void InfoBtnClick() {
        PopUp.GetComponent<PopUpPerc>().SetText(CreateInfo());
    }

    /// <summary>
    /// Writes one line per bike listed under the crate's dt_id, as name, surname, model, percent
    /// and the localized probability label. An unknown crate logs a message and returns an empty
    /// string.
    /// </summary>
    public string CreateInfo()
    {
        string info = string.Empty;
        List<CratePerc> percData = new List<CratePerc>();
        if (CratePerc.allBikecrates.ContainsKey(CrateData.dt_id))
        {
            percData = CratePerc.allBikecrates[CrateData.dt_id].Values.ToList();
        }
        else
        {
            Debug.Log("[BTN CRATE HANDLER] CratePerc.allBikecrates did not have key '" + CrateData.dt_id + "'.");
        }
        for (int i = 0; i < percData.Count; i++)
        {
            info += BikeData.objectList[percData[i].bikeId].name + " " + BikeData.objectList[percData[i].bikeId].surname + " " + BikeData.objectList[percData[i].bikeId].modelName + " " + percData[i].perc + "% " + LocalizedString.GetText("lbl_prob") + "\n";
        }
        return info;
    }
}
