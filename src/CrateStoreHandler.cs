using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Crate page of the store: one button per bike crate (BikeShopData). The button buys the crate with its
/// currency and opens it; its info button shows the odds in the PopUpPerc popup.
/// </summary>
public class CrateStoreHandler : MonoBehaviour
{
    public Transform holder;
    /// <summary>Crate button: btnCrateHandler and the buy Button on the root, a child with the info Button.</summary>
    public GameObject prefab;
    /// <summary>The odds popup (PopUpPerc).</summary>
    public GameObject popUpPerc;

    public void CreateList()
    {
        holder.DestroyChilds();

        foreach (BikeShopData crate in BikeShopData.objectList.Values)
        {
            BikeShopData data = crate;
            GameObject btn = holder.InstantiateAsChild(prefab);
            btnCrateHandler handler = btn.GetComponent<btnCrateHandler>();
            handler.SetPrefab(data, popUpPerc);

            Button[] buttons = btn.GetComponentsInChildren<Button>(true);
            buttons[0].onClick.RemoveAllListeners();
            buttons[0].onClick.AddListener(() => BuyCrate(data));
            if (buttons.Length > 1)
            {
                buttons[1].onClick.RemoveAllListeners();
                buttons[1].onClick.AddListener(handler.InfoBtnClick);
            }
        }
    }

    /// <summary>
    /// Pays the crate's price, then the server opens the crate (cloud script "BuyCrate").
    /// </summary>
    public void BuyCrate(BikeShopData data)
    {
        if (PlayerData.useMoney(data.quantity, data.currency_type, "crate", data.dt_id))
        {
            Debug.Log("[CRATE STORE HANDLER] Buying crate " + data.dt_id);
            AudioManager.playEffect("Click_avanti");
            PlayfabManager.Instance.OpenCrate(data.dt_id, data.icon);
        }
        else
        {
            AudioManager.playEffect("Click_Locked");
            PopupInappHandler.NotEnoughMoney(data.currency_type, data.quantity - PlayerData.OwnedMoney(data.currency_type));
        }
    }
}
