/*
 * Runs the top bar of the menus: player name, level and picture, three currencies, energy with its
 * recharge countdown, and the equipped bike's level. OnEnable snapshots the values from
 * PlayerData, and Update polls them every frame. When a value differs from the snapshot, Update
 * starts or retargets a Counter that rolls the label from the old value to the new one and stops a
 * looped sound when done. Counters live in a dictionary keyed by the value's name. Each counter
 * adds itself on construction and removes itself when its coroutine ends, before running its
 * callback. The static instance, set in Awake, serves the static profile setters and the easing
 * curve the counters read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class BarraManager : MonoBehaviour {

    /// <summary>
    /// Easing curve shared by every counter through the static instance. Its value from 0 to 1 maps
    /// the timer to the start-to-end blend.
    /// </summary>
    [SerializeField]
    private AnimationCurve counterAnim;
    public Sprite profileDefault;

    public Image Profile;
    public Text lbl_Player_Name;
    public Text lbl_Player_Level;

    public Text lbl_Soft_Currency;
    public Text lbl_Hard_Currency;

    public Text lbl_Premium_Currency;
    public Text lbl_Energy;
    public Text lbl_Energy_Next;
    public GameObject EnergyNext;

    public GameObject MoreBtn;
    public GameObject ReplayBtn;
    public GameObject firstButtonPressed = null;
    public GameObject pnlStore;
    /// <summary>
    /// The last values seen, compared each frame to detect a change that should animate.
    /// </summary>
    private int CoinsPrecedenti;
    private int BuksPrecedenti;
    private int TokenPrecedente;
    private int energyPrecedenti;
    private int LevelPrecedenti;

    /// <summary>
    /// Set by the most recently awoken bar; static setters and counters act on this one.
    /// </summary>
    public static BarraManager instance;
    private Dictionary<string, Counter> counters = new Dictionary<string, Counter>();

    [Header("Bike")]
    public Text lbl_bikeLevel;

    public static AnimationCurve CounterAnim { get { return instance.counterAnim; } }

    private void Awake()
    {
        instance = this;

        if (MoreBtn != null)
            MoreBtn.SetActive(true);

        if (ReplayBtn != null)
            ReplayBtn.SetActive(false);
        // Awake replaces the dictionary, dropping any entries registered before it.
        counters = new Dictionary<string, Counter>();
    }

    private void OnEnable()
    {
        lbl_Player_Level.text = PlayerData.Instance.level.ToString();
        lbl_Player_Name.text = PlayerData.Instance.name;

        if (PlayerData.Instance.profileImage != null) Profile.sprite = PlayerData.Instance.profileImage;
        else Profile.sprite = instance.profileDefault;

        // The snapshot is taken here so opening the bar shows current values at once instead of
        // counting up from 0.
        CoinsPrecedenti = PlayerData.Instance.curr1;
        BuksPrecedenti = PlayerData.Instance.curr2;
        energyPrecedenti = PlayerData.Instance.en;
        TokenPrecedente = PlayerData.Instance.curr3;

        // The format adds group separators and pads to two digits. For example, 5 shows as 05, and
        // 12345 shows as 12,345 under an English culture.
        lbl_Soft_Currency.text = PlayerData.Instance.curr1.ToString("0,0", CultureInfo.CurrentCulture);
        lbl_Hard_Currency.text = PlayerData.Instance.curr2.ToString("0,0", CultureInfo.CurrentCulture);
        lbl_Premium_Currency.text = PlayerData.Instance.curr3.ToString("0,0", CultureInfo.CurrentCulture);
        lbl_Energy.text = PlayerData.Instance.en.ToString();
        lbl_bikeLevel.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
    }

    /// <summary>
    /// Disabling stops the running counters' coroutines, so their entries go with them.
    /// </summary>
    private void OnDisable()
    {
        counters.Clear();
        AudioManager.stopEffectLoop("Added_money_Loop");
        AudioManager.stopEffectLoop("Added_banknote");
        AudioManager.stopEffectLoop("Added_token");
    }

    private void Update()
    {
        // These labels are rewritten every frame. A running counter's coroutine resumes after
        // Update in the same frame, so its rolling value is what stays on screen.
        lbl_Soft_Currency.text = PlayerData.Instance.curr1.ToString("0,0", CultureInfo.CurrentCulture);
        lbl_Hard_Currency.text = PlayerData.Instance.curr2.ToString("0,0", CultureInfo.CurrentCulture);
        lbl_Premium_Currency.text = PlayerData.Instance.curr3.ToString("0,0", CultureInfo.CurrentCulture);
        lbl_Energy.text = PlayerData.Instance.en.ToString() + "/" + PlayerData.enMax;

        if (PlayerData.Instance.en < PlayerData.enMax) 
        { 
            // The server's recharge time counts down; when it is over the wallet is read again for the new unit.
            PlayerData.enTimer -= Time.deltaTime;
            // Once the countdown has run out, the inventory is requested again whenever it is
            // ready; the label shows the remaining time in compact minutes and seconds.
            if (PlayerData.enTimer <= 0 && PlayerData.InventoryReady) PlayerData.updateInventory();
            lbl_Energy_Next.text = "NEXT: " + UtilClass.GetTimerTo(PlayerData.enTimer, false, UtilClass.TimerFormat.CompactMS);
            EnergyNext.SetActive(true);
        }
        else 
        {
            EnergyNext.SetActive(false);
        }

        // The snapshot is updated right after a counter starts or retargets, so each change is
        // handled once per frame it appears.
        if (CoinsPrecedenti != PlayerData.Instance.curr1)
        {
            if (DataManager.Instance.playerData.curr1 !=  CoinsPrecedenti)
            { 
                // The callback stops the looped coin sound when the roll finishes, including after
                // any retargets.
                StartCounter("curr1", lbl_Soft_Currency, CoinsPrecedenti, DataManager.Instance.playerData.curr1, ()=> {
                    AudioManager.stopEffectLoop("Added_money_Loop");
                });
                AudioManager.playEffectLoop("Added_money_Loop");
            }
            CoinsPrecedenti = PlayerData.Instance.curr1;
        }

        if (BuksPrecedenti != PlayerData.Instance.curr2)
        {
            if (PlayerData.Instance.curr2 != BuksPrecedenti)
            { 
                StartCounter("curr2", lbl_Hard_Currency, BuksPrecedenti, PlayerData.Instance.curr2, () => {
                    AudioManager.stopEffectLoop("Added_banknote");
                });
                AudioManager.playEffectLoop("Added_banknote");
            }
            BuksPrecedenti = PlayerData.Instance.curr2;
        }

        if (TokenPrecedente != PlayerData.Instance.curr3)
        {
            if (PlayerData.Instance.curr3 != TokenPrecedente)
            { 
                StartCounter("curr3", lbl_Premium_Currency, TokenPrecedente, PlayerData.Instance.curr3, () => {
                    AudioManager.stopEffectLoop("Added_token");
                });
                AudioManager.playEffectLoop("Added_token");
            }
            TokenPrecedente = PlayerData.Instance.curr3;
        }

        if (energyPrecedenti != PlayerData.Instance.en)
        {
            if (PlayerData.Instance.en != energyPrecedenti)
            {
                // Energy changes animate without a looped sound.
                StartCounter("en", lbl_Energy, energyPrecedenti, PlayerData.Instance.en);
            }

            energyPrecedenti = PlayerData.Instance.en;
        }

        // LevelPrecedenti is not set in OnEnable, so the first Update refreshes the level label
        // whenever the level differs from the remembered value.
        if (LevelPrecedenti != PlayerData.Instance.level)
        {
            LevelPrecedenti = PlayerData.Instance.level;
            lbl_Player_Level.text = PlayerData.Instance.level.ToString();
        }

        // The bike level is compared as text against the label, so the label is rewritten only
        // when the shown value differs.
        if (PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString() != lbl_bikeLevel.text)
        {
            lbl_bikeLevel.text = PlayerBikeXpData.objectList[PlayerData.Instance.equippedBike].bike_lvl.ToString();
        }

    }

    /// <summary>
    /// Plays the click sound and sets the store's landing page to the Bucks page before navigating,
    /// as BucksClick does without the sound.
    /// </summary>
    public void OnStoreClick()
    {
        AudioManager.playEffect("Click_avanti");
        StoreHandler.landingPage = StoreHandler.StorePage.Bucks;
        GotoShop();
    }


    public void OnPlayerClick()
    {
        AudioManager.playEffect("Click_avanti");
        GotoPlayer();
    }

    private void GotoPlayer()
    {
        MenuNavigationManager.Instance.Goto("player", navPosition.player);
    }

    private void GotoShop()
    {
        MenuNavigationManager.Instance.Goto("shop", navPosition.shop);
    }

    public void ActiveBrodcast()
    {
    }

    public static void SetProfileImg(Sprite img)
    {
        if (instance != null)
        {
            // A null image falls back to the default sprite. The call does nothing when no bar has
            // awoken.
            if (img != null) instance.Profile.sprite = img;
            else instance.Profile.sprite = instance.profileDefault;
        }
    }

    public static void SetProfileName(string name)
    {        
        instance.lbl_Player_Name.text = name;
    }

    public void CoinClick()
    {
        StoreHandler.landingPage = StoreHandler.StorePage.Coins;
        GotoShop();
    }

    public void BucksClick()
    {
        StoreHandler.landingPage = StoreHandler.StorePage.Bucks;
        GotoShop();
    }

    public void EnergyClick()
    {
        StoreHandler.landingPage = StoreHandler.StorePage.Energy;
        GotoShop();
    }

    /// <summary>
    /// Starts at most one coroutine per key. A new counter begins from the given start, not from
    /// the label's current text.
    /// </summary>
    private void StartCounter(string key, Text text, int start, int end, Action callback = null)
    {
        if (counters == null)
            counters = new Dictionary<string, Counter>();

        // A running counter for this key is retargeted instead of getting a second coroutine. It
        // rolls on from the value it shows, and its timer restarts.
        if (counters.ContainsKey(key))
        {
            counters[key].End = end;
        }
        else
        {
            new Counter(counters, key, text, start, end, callback);
            StartCoroutine(counters[key].coroutine);
        }
    }

    /// <summary>
    /// One animated number. Its current value survives a retarget, so the roll continues from where
    /// it is instead of jumping.
    /// </summary>
    private class Counter
    {
        public float current;
        private float start;
        private int end;
        public float time;
        public float timer;
        public IEnumerator coroutine;
        private Text label;
        public Action callback;

        /// <summary>
        /// Registers itself in the dictionary under the key. StartCounter checks the key first, so
        /// this Add does not meet a duplicate from that path.
        /// </summary>
        public Counter(Dictionary<string, Counter> counters, string key, Text label, int current, int end, Action callback)
        {
            this.current = current;
            this.end = end;
            this.label = label;
            // A log line always runs first; the caller's action is chained after it.
            this.callback = () => { Debug.Log("[BARRA MANAGER] Counter " + label.name + " ended."); };
            if (callback != null) this.callback += callback;

            SetTime();

            coroutine = CounterCoroutine(counters, key);

            counters.Add(key, this);
        }

        public int End
        {
            get { return end; }

            // Retargeting recomputes the duration from the value now shown and restarts the timer,
            // so the new roll has its full duration.
            set
            {
                end = value;

                SetTime();

                Debug.Log("[BARRA MANAGER] Counter " + label.name + " end changed to '" + end + "'.");
            }
        }

        private void SetTime()
        {
            // The duration grows with distance: differences up to 5 take 0.5 s, 10000 or more take
            // 4.5 s, and 2500 takes about 1.5 s.
            time = Mathf.Clamp01(Mathf.InverseLerp(5f, 10000f, Mathf.Abs(current - end))) * 4f + 0.5f;
            timer = 0f;
            start = current;
        }

        private IEnumerator CounterCoroutine(Dictionary<string, Counter> counters, string key)
        {
            Debug.Log("[BARRA MANAGER] Counter " + label.name + " started from '" + current + "' to '" + end + "'.");

            start = current;
            while (timer < time)
            {
                timer += Time.deltaTime;
                // The curve is read through the static instance, so counters rely on the bar that
                // is currently registered.
                current = Mathf.Lerp(start, End, instance.counterAnim.Evaluate(timer / time));

                label.text = current.ToString("0,0", CultureInfo.CurrentCulture);

                yield return null;
            }
            // The exact target is written after the loop, covering any rounding in the last
            // blended frame.
            label.text = End.ToString("0,0", CultureInfo.CurrentCulture);

            // The entry is removed before the callback runs, so a change seen after this starts a
            // fresh counter.
            counters.Remove(key);

            callback();
        }
    }
}
