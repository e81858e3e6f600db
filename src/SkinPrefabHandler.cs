/*
 * Sets up one skin button in a bike menu and reports clicks back to its handler. It shows an
 * unlocked or locked shop sprite, a lock or basic-skin overlay, a selection highlight and a new
 * badge. Select then clears the skin's new flag and passes the index to the handler. SetButton
 * must run before Select, because it stores the handler, id and index.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinPrefabHandler : MonoBehaviour
{
    public Image image;
    public Button button;
    public Image goLock;
    public Image goCanc;
    public GameObject selection;
    public GameObject newBadge;
    public GameObject effect;
	
    [Header("BASIC SKIN")]
    public Sprite basicBackGround;
    public Sprite basicIcon;

    [HideInInspector]
    public BikeMenuHandler handler;

    private string skinId;
    private int skinIndex;

    public void SetButton(BikeMenuHandler handler, string skinId, int skinIndex)
    {
        this.handler = handler;
        this.skinId = skinId;
        this.skinIndex = skinIndex;

        goCanc.gameObject.SetActive(false);
        goLock.gameObject.SetActive(false);

		// Ids missing from BikeSkinData fall back to the basic look, with goCanc shown and the
		// lock left hidden.
		if (BikeSkinData.objectList.ContainsKey(skinId))
        {
            goLock.gameObject.SetActive(!SkinPlayerData.objectList.Contains(skinId));

            if (SkinPlayerData.objectList.Contains(skinId))
                this.image.sprite = AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleShopSprite, BikeSkinData.objectList[skinId].sprite, true);
            else
                this.image.sprite = AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleShopSprite, BikeSkinData.objectList[skinId].spriteLock, true);
        }
        else
        {
            SetBasicSkinButton();
        }

        // Selection compares by skinIndex, not by skinId, so it must match the index the
        // handler uses.
        selection.SetActive(handler.selectedSkin == skinIndex);
        newBadge.SetActive(false);
        effect.SetActive(false);

        // The badge and effect show while the id is in BikeData.newSkin; Select removes it, but
        // the badge stays until SetButton runs again.
        if (BikeData.newSkin.Contains(skinId))
        {
            newBadge.SetActive(true);
            effect.SetActive(true);
        }
    }

    public void Select()
    {
        if (BikeData.newSkin.Contains(skinId))
        {
            BikeData.newSkin.Remove(skinId);
        }
        handler.SetSkin(skinIndex);
    }

    public void SetBasicSkinButton()
    {
        this.image.sprite = basicBackGround;
        goCanc.gameObject.SetActive(true);
    }
}
