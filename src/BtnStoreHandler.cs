using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

/// <summary>
/// One store button of the currency (coins/bucks) and energy pages: icon, price, quantity, discount and
/// currency. StoreHandler fills it and sets its Button's listener.
/// </summary>
public class BtnStoreHandler : MonoBehaviour
{
    public Image Icon;
    public Text Price;
    public Text Quantity;
    public UITextLocalized Text;
    public GameObject Discount;
    public Text DiscountText;
    public Image Currency;

    /// <summary>
    /// A currency pack: price is the store's localized price, currencyType the currency bought.
    /// </summary>
    public void SetPrefab(string icon, string price, int quantity, string discount, string currencyType)
    {
        Icon.sprite = AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, icon);
        Price.text = price;
        Quantity.text = quantity.ToString();
        Text.text = string.Empty;

        bool hasDiscount = !string.IsNullOrEmpty(discount) && discount != "0";
        Discount.SetActive(hasDiscount);
        DiscountText.text = hasDiscount ? discount + "%" : string.Empty;

        Currency.gameObject.SetActive(true);
        Currency.sprite = UtilClass.GetCurrencySprite(UtilClass.GetCurrencyTypeFromString(currencyType));
    }

    /// <summary>
    /// An energy pack: price is a number, a store price or a localization key ("lbl_whatch_video"), text a
    /// key or a timer, priceType the currency of the price ("" = none shown).
    /// </summary>
    public void SetPrefabEnergy(string icon, string price, int quantity, string text, string priceType)
    {
        Icon.sprite = AssetBundleManager.GetAsset<Sprite>(AssetBundleManager.BundleShopSprite, icon);
        Price.text = LocalizedString.GetText(price);
        Quantity.text = quantity.ToString();
        Text.text = LocalizedString.GetText(text);
        Discount.SetActive(false);

        Currency.gameObject.SetActive(!string.IsNullOrEmpty(priceType));
        if (!string.IsNullOrEmpty(priceType))
        {
            Currency.sprite = UtilClass.GetCurrencySprite(UtilClass.GetCurrencyTypeFromString(priceType));
        }
    }
}
