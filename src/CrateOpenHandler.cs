/*
 * Runs the crate opening screen through a static singleton set in Awake. Set must come first: it
 * stores the finish callback, navigates to crateopen, hides the bar, places the paddock camera and
 * spawns the crate with only the open button showing. Open plays the explosion, swaps the menu
 * bike to the crate's rider with victory animations, fills the info panel and records a new bike
 * or skin. BtnContinue removes the crate, returns to main and runs the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CrateOpenHandler : MonoBehaviour
{
    private static CrateOpenHandler singleton;

    public GameObject paddockCenter;
    public GameObject particleOpenName;
    public Button btnOpen;
    public Button btnContinue;
    public GameObject panelInfo;
    public Text panelInfoText;
    public Image panelInfoImg;

    private string riderInCrate;
    private GameObject crateGO;
    private System.Action OnCrateOpenFinish;

    private Queue<GameObject> particles = new Queue<GameObject>();

    public static CrateOpenHandler Singleton
    {
        get
        {
            return singleton;
        }
    }

    /// <summary>
    /// Deactivates itself right after registering, so the screen starts hidden while the static
    /// methods can still reach it.
    /// </summary>
    private void Awake()
    {
        singleton = this;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the static only if it still points here, so destroying an older instance doesn't drop
    /// a newer one.
    /// </summary>
    private void OnDestroy()
    {
        if (singleton == this)
        {
            singleton = null;
        }
    }

    /// <summary>
    /// Fails if no instance has run Awake, because it dereferences singleton.
    /// </summary>
    public static void Set(string riderName, string cratePrefabName, System.Action callback = null)
    {
        singleton.OnCrateOpenFinish = callback;
        MenuNavigationManager.Instance.Goto("crateopen", navPosition.crateopen);
        BarraManager.instance.gameObject.SetActive(false);

        //sistemazione grafica bike dietro crate
        PaddockHandler.Instance.SetCamPos();

        singleton._Set(riderName, cratePrefabName);
    }

    private void _Set(string riderName, string cratePrefabName)
    {
        //# GUI state control #
        panelInfo.SetActive(false);
        btnOpen.gameObject.SetActive(true);
        btnContinue.gameObject.SetActive(false);
        ///////////////////////

        riderInCrate = riderName;
        crateGO = UtilClass.InstantiateAsChild(AssetBundles.AssetBundleManager.GetAsset<GameObject>(AssetBundles.AssetBundleManager.BundleCrates, cratePrefabName),
                                               paddockCenter.transform, Vector3.zero, default(Quaternion), false);
        LoadPlayerMenuBike.Instance.ClearBike();
    }

    public static void Open()
    {
        singleton._Open(singleton.riderInCrate);
    }

    private void _Open(string riderId)
    {
        AudioManager.playEffect("Crate_Open");

        //play animations
        crateGO.GetComponent<Animator>().Play("Armature|Explosion");
        particleOpenName.SetActive(true);
        LoadPlayerMenuBike.Instance.bikeBuilder.Change(riderId, () =>
        {
            LoadPlayerMenuBike.Instance.bikeBuilder.AnimatorBike.SetBool("victory", true);
            LoadPlayerMenuBike.Instance.bikeBuilder.AnimatorRider.SetBool("victory", true);
            LoadPlayerMenuBike.Instance.bikeBuilder.AnimatorBike.SetBool("loop", true);
            LoadPlayerMenuBike.Instance.bikeBuilder.AnimatorRider.SetBool("loop", true);
            LoadPlayerMenuBike.Instance.bikeBuilder.AnimatorBike.SetTrigger("raceEnd");
            LoadPlayerMenuBike.Instance.bikeBuilder.AnimatorRider.SetTrigger("raceEnd");
        }, false);
        // Invoke finds DeleteParticlesGO by name, so renaming that method would stop the particles
        // being switched off after 15 seconds.
        Invoke("DeleteParticlesGO", 15f);

        //# GUI state control #
        btnOpen.gameObject.SetActive(false);
        btnContinue.gameObject.SetActive(true);
        ///////////////////////

        //ottengo nome piloti
        string bikeId = riderId.Split('-')[0];
        panelInfoText.text = BikeData.objectList[bikeId].DisplayName;
        if (BikeData.objectList[bikeId].number != "0")
            panelInfoText.text += "\n" + BikeData.objectList[bikeId].number;
        panelInfoText.text += "\n" + BikeData.objectList[bikeId].manufacturerName + " " + BikeData.objectList[bikeId].modelName;
        //ottengo sprite brand
        panelInfoImg.sprite = AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleIconeCostruttore, BikeData.objectList[bikeId].manufacturer.ToString());

        panelInfo.SetActive(true);


        // The full riderId decides the reward. A BikeData key is a new bike, which adds an
        // achievement step for its championship and a badge; any other id is a new skin.
        if (BikeData.objectList.ContainsKey(riderId))
        {
            BikeData newBike = BikeData.objectList[riderId];

            //ACHIEVEMENTS
            AchievementChecker.achievements.Increment(AchievementType.Sblocca_X_CatBikeY, (int)newBike.championship);
            BadgeEffectHandler.badgesToPlay.Enqueue(new BadgeEffectHandler.BadgeData(BikeData.objectList[riderId].name + " " + BikeData.objectList[riderId].surname, BadgeEffectHandler.BikeNewIcon));

            BikeData.newBikes.Add(riderId);
        }
        else
        {
            BikeData.newSkin.Add(riderId);
        }

        PlayerData.updateBikeStats();
    }

    private void DeleteParticlesGO()
    {
        particleOpenName.SetActive(false);
    }

    #region btn
    public void BtnOpen()
    {
        Open();
    }

    /// <summary>
    /// The callback runs last, after the crate is gone and main is showing. It stays stored until
    /// the next Set replaces it.
    /// </summary>
    public void BtnContinue()
    {
        Destroy(crateGO);

        //# GUI state control #
        BarraManager.instance.gameObject.SetActive(true);
        MenuNavigationManager.Instance.Goto("main", navPosition.main);
        ///////////////////////

        if (OnCrateOpenFinish != null)
        {
            OnCrateOpenFinish();
        }
    }
    #endregion
}
