using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using Firebase.Analytics;

/// <summary>
/// Class to handle the main menu scene : notification counters for spinandwin,daily quest rewards, free coin rewards.
/// This class contains actions on buttons press by the player.
/// </summary>
public class PaddockHandler : MonoBehaviour
{
    #region STATIC_VARIABLES
    // Singleton Instance
    static PaddockHandler instance;
    #endregion


    #region SCENE_VARIABLES

    [Header("Scene SETUP")]
    public GameObject paddock;
    public Transform Cam;
    public Vector3 TarghetPosition;

    [Header("SPRITES")]
    public Sprite btnReady;
    public Sprite btnNotReady;

    [Header("Notifications bar left")]
    public Image sprDaily;
    public Image sprSpinAndWin;
    public GameObject btnFree;

    public GameObject btnDailyQuest;
    public GameObject btnSpinAndWin;

    public GameObject pnlRewards;

    public GameObject timerBundlePack;
    public Text timerBundlePackText;

    public GameObject bikeNewBadge;
    public GameObject bikeNewEffect;

    public GameObject fansEffect;

    public GameObject AdsBtn;
    public Text AdsBtnText;

    [Header("Notifications bar right")]
    public Sprite btnFanActive;
    public Sprite btnFanNotActive;

    public Image btnFansChallenge;
    public Image btnTimeChallenge;
    public Text btnFansChallengeTime;
    public Text btnTimeChallengeTime;

    [Header("GUI")]
    public Image sprAchive;
    public GameObject pnlStore;
    public GameObject firstButtonPressed;

    public PopUpStoreHandler pnlPopupStore;
    public RewardsHandler rewardsHandler;
    #endregion

    #region PRIVATE_VARIABLES
    private bool calledServerTime = false;

    // bundle timer
    private Color timerColor;

    // animations buttons menu,this is assigned because out of camera it wont send the animation.
    private Animation btnDailyQuestAnimation;
    private Animation btnFreeCoinAnimation;
    private Animation btnSpinAndWinAnimation;
    #endregion

    #region STATIC_METHODS
    /// <summary>
    /// Instance object to be called through the class
    /// </summary>
    public static PaddockHandler Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion

    #region MONOBEHAVIOUR_METHODS

    /// <summary>
    /// Runs on class initialization
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Runs prior to the first frame update
    /// </summary>
    private void Start()
    {
        RequestDailyBonus();

        // funcion que inicializa todos lo script que corren en la escena de la paddock
        AdvManager.Instance.Init();
        PlayerData.updateBikeStats();
        LootboxHandler.Init();

        //creamos las animaciones y las lanzamaos luego cuando sea el boton de la recompensa esta en estado ready
        //se recuperan los animation de los todos los gameObject de los botones
        btnDailyQuestAnimation = btnDailyQuest.GetComponent<Animation>();
        btnSpinAndWinAnimation = sprSpinAndWin.GetComponent<Animation>();

        // Check if tutorial hook needed
        if (TutorialManager.hookAfterTutorial)
        {
            // Turn on loading screen manually
            LoadingMock.Set(true);

            // Reset tutorial hook flag
            TutorialManager.hookAfterTutorial = false;

            // Transition to multiplayer dummy race
            MultiplayerMenuHandler multiplayerMenu = transform.parent.GetComponentInChildren<MultiplayerMenuHandler>(true);
            multiplayerMenu.gameObject.SetActive(true);
            // The tutorial hook flag is cleared before leaving, so the dummy race is entered only
            // once per hook. Deactivating this object afterwards runs OnDisable and stops Update,
            // so the else-branch setup is skipped.
            multiplayerMenu.MultiplayerDummyRace(80002, "00");

            // Disable paddock view to transition to multiplayer race
            gameObject.SetActive(false);
        }
        else
        {
            // Else resume normal operation
            VersionUpdatePopup();
            PlayfabManager.FacebookLinkPopupCheck();

            // timer stuff
            timerColor = timerBundlePackText.color;
            BundleStoreHandler.Init();

            // notifications
            SpinAndWinNotification(); // check spinandwin notification

            // retention local notifications (1, 3 and 7 days)
            LocalNotificationManager.SetLocalNotification("lbl_one_day_retention_notification", 86400);
            LocalNotificationManager.SetLocalNotification("lbl_three_day_retention_notification", 259200);
            LocalNotificationManager.SetLocalNotification("lbl_seven_day_retention_notification", 604800);
        }
    }

    /// <summary>
    /// Runs on Scene Activation
    /// </summary>
    private void OnEnable()
    {
        paddock.SetActive(true);
        // Show Bike and gear - in case something changed
        if (LoadPlayerMenuBike.Instance)
        {
            // Re-shows the equipped bike on every activation, since it may have changed on another
            // screen.
            LoadPlayerMenuBike.Instance.ChangeBike(
                PlayerData.Instance.EquippedBikeId, false);
        }

        AdsBtnText.text = "+" + VipBonusData.objectList[PlayerData.Instance.vipPlayerData.VipLevel.ToString()].bonus_free_coins;
        // Video availability is checked only when this object is enabled, not every frame.
        if (!AdvManager.Instance.GetVideoLoaded())
        {
            AdsBtn.SetActive(false);
        }
        else
        {
            AdsBtn.SetActive(true);
        }

    }

    /// <summary>
    /// Runs on Scene Deactivation
    /// </summary>
    private void OnDisable()
    {
        // Keeps the paddock visible when moving to crate opening or the bike screen. The null
        // checks cover teardown, when the navigation controller or the paddock may already be
        // destroyed.
        if (NavigationController.Instance != null && NavigationController.Instance.getPosition() != navPosition.crateopen && NavigationController.Instance.getPosition() != navPosition.bike && paddock != null)
        {
            paddock.SetActive(false);
        }
    }

    /// <summary>
    /// Runs once per frame update
    /// </summary>
    void Update()
    {
        //gesyion del movimiento de la camara
        SetCamPos(Vector3.Lerp(Cam.position, TarghetPosition, 5f * Time.deltaTime));

        //se encarga de mostrar el boton de recompensa libre si se cumple la condicion del tiempo.
        if (TimerManager.existTimer("freeCoinTimer"))
        {
            if (!TimerManager.instance.isTimerExpired("freeCoinTimer"))
            {
                btnFree.SetActive(false);
            }
            else
            {
                btnFree.SetActive(true);
            }
        }
        else
        {
            btnFree.SetActive(false);
            // Fallback; Client should never be able to get to this state
            if (!calledServerTime)
            {
                // The flag is never reset, so the server time is requested at most once for this
                // component's lifetime.
                calledServerTime = true; // Ensure it only happens once
                TimerManager.instance.checkserverTime();
            }
        }
        //mostrar notificacion de rewards
        DailyQuestNotification();
        //mostrar notificacion de spin and win
        SpinAndWinNotification();

        //se activan las notificaciones de los logros
        if (AchievementHandler.Collect)
        {
            sprAchive.gameObject.SetActive(true);
        }
        else
        {
            sprAchive.gameObject.SetActive(false);
        }
        //controla el tiempo para el crono de los bundles
        if (BundleStoreHandler.BundlesAvailable > 0)
        {
            // The countdown text is only refreshed while at least one bundle is available.
            timerBundlePackText.text = UtilClass.GetTimerUTCTo(BundleStoreHandler.NearestTimeEnd, true, UtilClass.TimerFormat.TotalHM);
            BundleStoreHandler.CheckBundlesAvailability();
        }
        // fans challenge button notification
        FansChallengeManager.Singleton.SetBtnTimer();

        // time challenge button notification
        TimeChallengeManager.Instance.SetBtnTimer();

        if (BikeData.newBikes.Count > 0 || BikeData.newSkin.Count > 0)
        {
            // The activeInHierarchy checks avoid calling SetActive every frame. The badge and the
            // effect always switch together.
            if (!bikeNewBadge.activeInHierarchy)
            {
                bikeNewBadge.SetActive(true);
                bikeNewEffect.SetActive(true);
            }
        }
        else
        {
            if (bikeNewBadge.activeInHierarchy)
            {
                bikeNewBadge.SetActive(false);
                bikeNewEffect.SetActive(false);
            }
        }
    }
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Default navigation camera position
    /// </summary>
    public void SetCamPos()
    {
        Cam.position = TarghetPosition;

    }

    /// <summary>
    /// Overload navigation camera position method 
    /// </summary>
    /// <param name="pos"></param>
    public void SetCamPos(Vector3 pos)
    {
        Cam.position = pos;
    }

    /// <summary>
    ///  metodo que se encarga de mostrar la notificacion estado de las recompensas diaria.
    /// </summary>
    private void DailyQuestNotification()
    {
        //nos fijamos si se puede thoma, le damos la animacion
        if (DailyQuestManager.Collectable)
        {
            sprDaily.sprite = btnReady;

            // The wrap mode is only assigned when it differs. Switching to ClampForever lets the
            // running loop reach its end and hold the last frame, rather than stopping it
            // abruptly.
            if (btnDailyQuestAnimation.wrapMode != WrapMode.Loop)
                btnDailyQuestAnimation.wrapMode = WrapMode.Loop;

            btnDailyQuestAnimation.Play();
        }
        else
        {
            //la animacion se deja de reproducir y al boton se le vuelve a poner el botton notrady.
            sprDaily.sprite = btnNotReady;

            if (btnDailyQuestAnimation.wrapMode != WrapMode.ClampForever)
                btnDailyQuestAnimation.wrapMode = WrapMode.ClampForever;

        }
    }

    /// <summary>
    /// metodo que se encarga de mostrar notificacion del spinandwin
    /// </summary>
    private void SpinAndWinNotification()
    {
        // The button is ready when the player owns any SW or SP currency.
        if (PlayerData.OwnedMoney(CurrencyType.SW) > 0 || PlayerData.OwnedMoney(CurrencyType.SP) > 0)
        {
            //nos fijamos si se puede thoma, le damos la animacion
            sprSpinAndWin.sprite = btnReady;

            if (btnSpinAndWinAnimation.wrapMode != WrapMode.Loop)
                btnSpinAndWinAnimation.wrapMode = WrapMode.Loop;

            btnSpinAndWinAnimation.Play();
        }
        else
        {
            //reseteamos la animacion botton is not ready
            sprSpinAndWin.sprite = btnNotReady;

            if (btnSpinAndWinAnimation.wrapMode != WrapMode.ClampForever)
                btnSpinAndWinAnimation.wrapMode = WrapMode.ClampForever;
        }
    }

    /// <summary>
    /// metodod donde se encarga de activar la notificaion del botton BundlePack.
    /// </summary>
    public void SetBtnBundlePack(bool seen = false)
    {
        // settimeout fixes bug in unity where negative number constantly sets the time
        // Texts are set in update
        timerBundlePack.gameObject.SetActive(true); 
        timerBundlePack.gameObject.SetActive(false);
        timerBundlePack.gameObject.SetActive(BundleStoreHandler.BundlesAvailable > 0);

        // marca de color amarillo si quiere verlo  y blanco es que no quiere , que se cuenta como que lo ha visto
        timerBundlePackText.color = seen ? Color.white : timerColor;

        // si es falso quiere decir que no quiere y es la primera vez que lo hace
        if (!seen && !StartManager.bundleShow && BundleStoreHandler.BundlesAvailable > 0)
        {
            StartCoroutine(checkOfferPopUpShow());
        }
    }

    /// <summary>
    /// metodode la paddock que se encarga de pasar a la escena de la store
    /// </summary>
    public void GotoShop()
    {
        GotoShop(true);
    }
    public void GotoShop(bool useBundles)
    {
        // Landing page rules: Bundles if bundles are available and allowed; otherwise Bundles if
        // the free coin timer has expired, or Crate if it is still running. If the timer is
        // missing, the previous landing page is kept.
        if (BundleStoreHandler.BundlesAvailable > 0 && useBundles)
        {
            FirebaseAnalytics.LogEvent("welcomepack_popup_open");
            StoreHandler.landingPage = StoreHandler.StorePage.Bundles;
        }
        else if (TimerManager.existTimer("freeCoinTimer")) // Check for exist to prevent null pointer
        {
            if (TimerManager.instance.isTimerExpired("freeCoinTimer")) // post claim, bundles didnt show - fallback
            {
                StoreHandler.landingPage = StoreHandler.StorePage.Bundles;
            }
            else
            {
                StoreHandler.landingPage = StoreHandler.StorePage.Crate;
            }
        }

        MenuNavigationManager.Instance.Goto("shop", navPosition.shop);
    }

    /// <summary>
    /// Metodo que lo que hace es pasar a la parte de la bikeshop
    /// </summary>
    public void GotoBike()
    {
        MenuNavigationManager.Instance.Goto("bike", navPosition.bike);
    }

    /// <summary>
    /// meotodo que pasa a la parte dende se muestra el jugador con lo achievements, settings y demas.
    /// </summary>
    public void GotoPlayer()
    {
        MenuNavigationManager.Instance.Goto("player", navPosition.player);
    }

    public void GotoMultiplayer()
    {
        MenuNavigationManager.Instance.Goto("multiplayer", navPosition.multiplayer);
    }

    /// <summary>
    /// se encarga de dar lanzar al botton fans challenge
    /// </summary>
    public void GotoFans()
    {
        FirebaseAnalytics.LogEvent("fans_challenge");
        MenuNavigationManager.Instance.Goto("fans", navPosition.fans);
    }

    /// <summary>
    /// see GotoFans
    /// </summary>
    public void GotoTime()
    {
        // Does nothing while there is no current time challenge, so no analytics event is logged
        // either.
        if (TimeChallengeManager.CurrentChallenge == null)
        {
            return;
        }

        FirebaseAnalytics.LogEvent("time_challenge");
        MenuNavigationManager.Instance.Goto("time", navPosition.time);
    }

    /// <summary>
    /// Se pasa a la escena de lo que es las races
    /// </summary>
    public void GotoRace()
    {
        MenuNavigationManager.Instance.Goto("race", navPosition.race);
    }

    /// <summary>
    /// se pasa a la escena de lo que es las career
    /// </summary>
    public void GotoCareer()
    {
        MenuNavigationManager.Instance.Goto("career", navPosition.career);
    }

    /// <summary>
    /// el reward_1 es el logué se redirige y se pasa a la escena lo que son las rewards individual, crea el comportamiento
    /// </summary>
    public void GotoRewards()
    {
        // Clear rewards handler stuff
        if (RewardsHandler.Instance)
        {
            RewardsHandler.Instance.openFromServer = false;
        }

        MenuNavigationManager.Instance.Goto("rewards", navPosition.rewards);
    }
    /// <summary>
    /// el reward_2 lo que hace es pasar a al escena de lo que son los daily quests
    /// </summary>
    public void GotoDailyQuests()
    {
        MenuNavigationManager.Instance.Goto("dailyquests", navPosition.dailyquests);
    }

    public void GotoBundlePack()
    {
        MenuNavigationManager.Instance.Goto("bundlepack", navPosition.bundlepack);
    }

    /// <summary>
    /// reward_3, el botton para la notificacion y ademas pasa a la pagiana ,se pasa a la escena del spin and win
    /// </summary>
    public void GotoSpinAndWin()
    {
        MenuNavigationManager.Instance.Goto("spinandwin", navPosition.spinandwin);
    }
    #endregion

    #region PRIVATE_METHODS
    /// <summary>
    /// mirar tema recompensa diario, se hace una llamada a internet para recuperarla desde internet.
    /// </summary>
    private void RequestDailyBonus()
    {
        //setiamos el objeto para solicitar la info a cloudscript
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "CheckIn",
            RevisionSelection = CloudScriptRevisionOption.Latest
        };

        //hacemos la solicitud desde el mismocliente al servidor
        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            // The CheckIn result is parsed as text. A null parse result leaves the rewards index
            // unchanged.
            DailyBonusParsed daily_reward = DataManager.Instance.parseDailyBonus(result.FunctionResult.ToString());

            if (daily_reward != null)
            {
                // An empty id only moves the index to the login streak. A non-empty id must be
                // numeric, or int.Parse throws, and it opens the server reward.
                if (string.IsNullOrEmpty(daily_reward.id))
                {
                    rewardsHandler.currentIndex = daily_reward.LoginStreak;
                }
                else
                {
                    rewardsHandler.currentIndex = int.Parse(daily_reward.id);
                    rewardsHandler.OpenFromServer(daily_reward);
                }
            }
        }, error =>
        {
            Debug.LogError("Error calling CheckIn in Cloud Script:");
            Debug.Log(error.ErrorMessage);
            // On failure the loading overlay is removed so the menu is not left blocked.
            MenuNavigationManager.Instance.removeLoading();
        });
    }

    private void VersionUpdatePopup()
    {
        string version = AppVersion.androidVersion;
        // The check runs only while justStarted is true. The flag is cleared only when the popup
        // is shown, so matching versions leave it set. Any string difference from
        // Application.version triggers the prompt.
        if (StartManager.justStarted == true && version != Application.version)
        {
            StartManager.justStarted = false;
            PopUpHandler.ActivatePopup("lbl_update_title", "lbl_update_text", null, "lbl_reviewrequest_btn1", null, "lbl_update_title", () =>
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.racinggame");
            }, false);
        }
    }

    public void RefreshFansChallenge()
    {
        MenuNavigationManager.Instance.Back();
        // The coroutine waits one frame after Back before navigating again, and only then removes
        // the loading overlay.
        StartCoroutine(RefreshFansChallengeCoroutine());
    }

    public void RefreshTimeChallenge()
    {
        MenuNavigationManager.Instance.Back();
        StartCoroutine(RefreshTimeChallengeCoroutine());
    }

    IEnumerator RefreshFansChallengeCoroutine()
    {
        yield return null;
        GotoFans();
        MenuNavigationManager.Instance.removeLoading();
    }

    IEnumerator RefreshTimeChallengeCoroutine()
    {
        yield return null;
        GotoTime();
        MenuNavigationManager.Instance.removeLoading();
    }

    /// <summary>
    /// Metodo para el debug pasar a la scena de Showroom
    /// </summary>
    public void Showroom() // Debug function
    {
        SceneManager.LoadSceneAsync("Showroom");
    }

    public void CrateDebugShene()
    {
        CrateOpenHandler.Set("m_10", "crate01");
    }

    IEnumerator checkOfferPopUpShow()
    {
        // Waits for popups to clear, then for the rewards panel to close, then for popups again,
        // since closing rewards can leave new ones queued.
        while (PopUpHandler.PopupActive || PopUpHandler.PopupEnqued)
        {
            yield return CoroutineOptimization.WaitSeconds05;
        }

        if (RewardsHandler.Instance != null)
        {
            while (RewardsHandler.Instance.gameObject.activeInHierarchy)
            {
                yield return CoroutineOptimization.WaitSeconds05;
            }
        }

        while (PopUpHandler.PopupActive || PopUpHandler.PopupEnqued)
        {
            yield return CoroutineOptimization.WaitSeconds05;
        }

        GotoShop(true);
        // The flag is set after opening the shop. SetBtnBundlePack checks it so that later calls
        // do not push the offer again.
        StartManager.bundleShow = true;
    }
    #endregion

}
