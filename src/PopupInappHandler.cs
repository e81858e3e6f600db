using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// "Not enough currency" popup: tells which currency is short and by how much. In MainMenu its second
/// button opens the shop on the page that sells that currency.
/// </summary>
public static class PopupInappHandler
{
    public static void NotEnoughMoney(CurrencyType type, int missing)
    {
        Debug.Log("[POPUP INAPP HANDLER] Missing " + missing + " " + type);

        string title = "lbl_no_" + type + "_title";
        string text = LocalizedString.GetText("lbl_no_" + type + "_text") + " -" + missing;
        Sprite icon = UtilClass.GetCurrencySprite(type);

        if (SceneManager.GetActiveScene().name == "MainMenu" && MenuNavigationManager.Instance != null)
        {
            PopUpHandler.ActivatePopup(title, text, icon, "lbl_cancel", null, "lbl_shop", () => GotoShop(type));
        }
        else
        {
            PopUpHandler.ActivatePopup(title, text, icon, "lbl_ok");
        }
    }

    static void GotoShop(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.C1:
                StoreHandler.landingPage = StoreHandler.StorePage.Coins;
                break;
            case CurrencyType.C2:
                StoreHandler.landingPage = StoreHandler.StorePage.Bucks;
                break;
            case CurrencyType.EN:
                StoreHandler.landingPage = StoreHandler.StorePage.Energy;
                break;
            default:
                StoreHandler.landingPage = StoreHandler.StorePage.Crate;
                break;
        }
        MenuNavigationManager.Instance.Goto("shop", navPosition.shop);
    }
}
