using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bundle offer of the store: name, contents, price, discount and time left. Its Button buys the pack
/// with real money; once paid, its crates are opened one after the other (PlayfabManager.BundleCrateBuy).
/// </summary>
public class BundlePackHandler : MonoBehaviour
{
    public Text Name;
    public Text Contents;
    public Text Price;
    public Text Discount;
    public Text Timer;
    public Button BtnBuy;

    BundlePackData data;

    public void Set(BundlePackData pack)
    {
        data = pack;

        Name.text = LocalizedString.GetText(pack.lbl_name);

        string contents = string.Empty;
        foreach (BundlePackData.ItemCurrency currency in pack.itemCurrency)
        {
            contents += "+" + currency.quantity_type + " " + currency.currency_type + "\n";
        }
        foreach (BundlePackData.ItemCrate crate in pack.itemCrate)
        {
            contents += LocalizedString.GetText(crate.lbl_crate) + "\n";
        }
        Contents.text = contents;

        Price.text = !string.IsNullOrEmpty(pack.storegoogle) && GlobalStoreManager.storePriceList.ContainsKey(pack.storegoogle) ? GlobalStoreManager.storePriceList[pack.storegoogle] : string.Empty;
        Discount.text = pack.discount > 0 ? "-" + pack.discount + "%" : string.Empty;

        BtnBuy.onClick.RemoveAllListeners();
        BtnBuy.onClick.AddListener(BuyClick);
    }

    void Update()
    {
        if (data != null)
        {
            Timer.text = UtilClass.GetTimerUTCTo(data.timeEnd, true, UtilClass.TimerFormat.TotalHM);
        }
    }

    public void BuyClick()
    {
        Debug.Log("[BUNDLE PACK HANDLER] Buying bundle " + data.id + " (" + data.storegoogle + ")");
        BundlePackData pack = data;
        GlobalStoreManager.Purchase(pack.storegoogle, delegate
        {
            PlayfabManager.BundleCrateBuy(pack);
        });
    }
}
