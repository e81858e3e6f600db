using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Shared parsing, pricing, formatting and UI-list helpers. Stateless apart from the
/// PlayerPrefs-free lookups it calls.
/// </summary>
public static class UtilClass 
{
    public enum TimerFormat
    {
        Default,
        Extended,
        CompactMS,
        TotalHM
    }

    /// <summary>
    /// Splits on a single character. Empty pieces between adjacent separators, or at either end,
    /// are kept as empty strings.
    /// </summary>
    public static List<string> StringToListString(string _data, char _splitBy)
    {
        var list = new List<string>();

        var parts = _data.Split(_splitBy);
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] != _splitBy.ToString())
                list.Add(parts[i]);
        }

        return list;

    }

    /// <summary>
    /// Every piece must parse as an int. A trailing separator leaves an empty piece, and an empty
    /// or non-numeric piece makes int.Parse throw.
    /// </summary>
    public static List<int> StringToListInt(string _data, char _splitBy)
    {
        var list = new List<int>();

        var parts = _data.Split(_splitBy);

        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] != _splitBy.ToString())
                list.Add(int.Parse(parts[i]));
        }
        return list;
    }

    /// <summary>
    /// Accepts both the short codes and the "cur_" ids for the same currency. Any other value is
    /// logged and treated as C1, so a typo silently prices in C1.
    /// </summary>
    public static CurrencyType GetCurrencyTypeFromString(string _data)
    {
        switch (_data)
        {
            case "C1": return CurrencyType.C1;
            case "C2": return CurrencyType.C2;
            case "C3": return CurrencyType.C3;
            case "EN": return CurrencyType.EN;
            case "SW": return CurrencyType.SW;
            case "SP": return CurrencyType.SP;
            case "cur_01": return CurrencyType.C1;
            case "cur_02": return CurrencyType.C2;
            case "cur_03": return CurrencyType.C3;
            case "cur_en": return CurrencyType.EN;
            case "cur_sw": return CurrencyType.SW;
            case "cur_sp": return CurrencyType.SP;
            default:
                Debug.Log("[GET CURRENCY TYPE FROM STRING] Currency '" + _data + "' does not match a known CurrencyType, please change the name or add it to this function.\nReturning CurrencyType.C1");
                return CurrencyType.C1;
        }
    }

    /// <summary>
    /// SW, SP and any other type fall back to the soft-currency icon. The sprite is loaded from
    /// Resources on every call.
    /// </summary>
    public static Sprite GetCurrencySprite(CurrencyType _data)
    {
        string path;
        switch (_data)
        {
            case CurrencyType.C1:
                path = "Img/Icone Giocatore/SoftCcy";
                break;
            case CurrencyType.C2:
                path = "Img/Icone Giocatore/HardCcy";
                break;
            case CurrencyType.C3:
                path = "Img/Icone Giocatore/SpacialCcy";
                break;
            case CurrencyType.EN:
                path = "Img/Icone Giocatore/EnergyCcy";
                break;
            default:
                path = "Img/Icone Giocatore/SoftCcy";
                break;
        }

        return Resources.Load<Sprite>(path);
    }
    /// <summary>
    /// The icon suffix is the quantity bucket, clamped and padded to two digits. C1 buckets use a
    /// tenth of the quantity, so 1500 soft becomes 150, then bucket 2, giving "STKSoft02". C2 never
    /// goes below 02, and EN never above 05. SW and SP have no reward sprite and return null.
    /// </summary>
    public static Sprite GetCurrencySpriteReward(CurrencyType cType, int quantity) {
        switch (cType) {
        case CurrencyType.C1:
            return AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleShopSprite, "STKSoft"+Mathf.Clamp(CurrencyIndexByQuantity(quantity/10),0,6).ToString("00"),true);

        case CurrencyType.C2:
            return AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleShopSprite, "STKHard"+Mathf.Clamp(CurrencyIndexByQuantity(quantity),2,7).ToString("00"),true);
        case CurrencyType.C3:
                return Resources.Load<Sprite>("Img/Icone Giocatore/SpacialCcy");
        case CurrencyType.EN:
            return AssetBundles.AssetBundleManager.GetAsset<Sprite>(AssetBundles.AssetBundleManager.BundleShopSprite, "STKEnergy"+Mathf.Clamp(CurrencyIndexByQuantity(quantity),0,5).ToString("00"),true);
        default:
            Debug.LogError("No reward sprite for '" + cType.ToString() + "' currency.");
                return null;
        }
    }

    /// <summary>
    /// Upper bounds are inclusive: 100 gives 1, 101 gives 2, and anything above 5000 gives 7. Zero
    /// and negative quantities give 1.
    /// </summary>
    private static int CurrencyIndexByQuantity(int quantity) {
        if (quantity <= 100) {
            return 1;
        } else if (quantity <= 200) {
            return 2;
        } else if (quantity <= 500) {
            return 3;
        } else if (quantity <= 1000) {
            return 4;
        } else if (quantity <= 2000) {
            return 5;
        } else if (quantity <= 5000) {
            return 6;
        } else {
            return 7;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Both the "CFR" and "CRF" spellings are accepted. An
    /// unknown name returns CRF250 with no log.
    /// </summary>
    public static bikeModel GetBikeModel(string _data)
    {
        var model = bikeModel.CRF250;
        switch (_data)
        {
            case "CFR 250":
                model = bikeModel.CRF250;
                break;
            case "CFR 450":
                model = bikeModel.CRF450;
                break;
            case "CRF 250":
                model = bikeModel.CRF250;
                break;
            case "CRF 450":
                model = bikeModel.CRF450;
                break;
            case "FC250":
                model = bikeModel.FC250;
                break;
            case "FC450":
                model = bikeModel.FC450;
                break;
            case "KX 250F":
                model = bikeModel.KX250F;
                break;
            case "KX 450":
                model = bikeModel.KX450;
                break;
            case "450 SX-F Factory Edition":
                model = bikeModel.SX450_FFactoryEdition;
                break;
            case "KTM 250SX-F Factory Edition":
                model = bikeModel.KTM250SX_FFactoryEdition;
                break;
            case "RM-Z450":
                model = bikeModel.RM_Z450;
                break;
            case "YZ250F":
                model = bikeModel.YZ250F;
                break;
            case "YZ450F":
                model = bikeModel.YZ450F;
                break;
        }
        return model;
    }

    /// <summary>
    /// Unknown or differently cased names return Honda with no log.
    /// </summary>
    public static bikeManufacturer GetBikeManufacturer(string _data)
    {
        var manufacturer = bikeManufacturer.Honda;
        switch (_data)
        {
            case "Honda":
                manufacturer = bikeManufacturer.Honda;
                break;
            case "Husqvarna":
                manufacturer = bikeManufacturer.Husqvarna;
                break;
            case "Kawasaki":
                manufacturer = bikeManufacturer.Kawasaki;
                break;
            case "KTM":
                manufacturer = bikeManufacturer.KTM;
                break;
            case "Suzuki":
                manufacturer = bikeManufacturer.Suzuki;
                break;
            case "Yamaha":
                manufacturer = bikeManufacturer.Yamaha;
                break;
        }
        return manufacturer;
    }

    /// <summary>
    /// The "x" and "SX" spellings map to the same category. Anything else returns c250x.
    /// </summary>
    public static championshipCategory GetChampionshipCategory(string _data)
    {
        switch (_data)
        {
            case "250x": return championshipCategory.c250x;
            case "450x": return championshipCategory.c450x;
            case "250SX": return championshipCategory.c250x;
            case "450SX": return championshipCategory.c450x;
            default: return championshipCategory.c250x;
        }
    }

    /// <summary>
    /// Looks up the stats cap for a bike level, using the Max250 column for 250SX bikes and Max450
    /// for all others. Once the level reaches that cap, it returns 99 instead of the cap.
    /// </summary>
    public static int GetMaxBikeStatsLevel(int level, string idBike)
    {
        int maxLevel = 0;
        var bikeData = BikeData.objectList[idBike];

        if (bikeData.championship == BikeData.Championship._250SX)
        {
            if (level >= BikeStatsLevel.objectList[level].Max250)
                maxLevel = 99;
            else
                maxLevel = BikeStatsLevel.objectList[level].Max250;
        }
        else
        {
            if (level >= BikeStatsLevel.objectList[level].Max450)
                maxLevel = 99;
            else
                maxLevel = BikeStatsLevel.objectList[level].Max450;
        }

        return maxLevel;
    }

    /// <summary>
    /// Costs come from the 250 or 450 table, indexed by statsLevel. A stats level already at or
    /// above the bike level's cap costs 0.
    /// </summary>
    public static int GetBikesStatsLevelCost(int bikeLevl, int statsLevel, string idBike)
    {
        int cost = 0;
        var bikeData = BikeData.objectList[idBike];

        if (bikeData.championship == BikeData.Championship._250SX)
        {
            if (statsLevel >= BikeStatsLevel.objectList[bikeLevl].Max250)
                cost = 0;
            else
                cost = BikeStattsLevel250.objectList[statsLevel].cost;
        }
        else
        {
            if (statsLevel >= BikeStatsLevel.objectList[bikeLevl].Max450)
                cost = 0;
            else
                cost = BikeStattsLevel450.objectList[statsLevel].cost;
        }

        return cost;
    }

    /// <summary>
    /// The highest bike level is the number of entries in the level table.
    /// </summary>
    public static int GetMaxBikeLevel()
    {
        return BikeStatsLevel.objectList.Count;
    }

    /// <summary>
    /// Unknown values map to "any", not "all".
    /// </summary>
    public static championshipRegion GetChampionshipRegion(string _data)
    {
        switch (_data)
        {
            case "all": return championshipRegion.all;
            case "west": return championshipRegion.west;
            case "east": return championshipRegion.east;
            default: return championshipRegion.any;
        }
    }

    /// <summary>
    /// Get a price based on the TimeEnd specified andd on the fixed cost and cost step.
    /// NB: Unit of Measure referes to timestep not to the cost type
    /// </summary>
    /// <param name="timeEnd">Timespan ending date</param>
    /// <param name="timeStep">Interval of time where a new unitOfMeasure is created</param>
    /// <param name="costStep">The cost applied to all unitOfMeasure created between the 2 dates</param>
    /// <param name="fixedCost">Set a fixed cost that is always added to the final amount</param>
    /// <returns></returns>
    public static int GetPriceOnTimeSteps(DateTime timeEnd, float timeStep, int costStep, int fixedCost = 0)
    {
        // Measures from the current UTC time, so timeEnd must also be in UTC.
        return GetPriceOnTimeSteps(DateTime.UtcNow, timeEnd, timeStep, costStep, fixedCost);
    }

    /// <summary>
    /// Get a price based on the TimeEnd specified andd on the fixed cost and cost step.
    /// NB: Unit of Measure referes to timestep not to the cost type
    /// </summary>
    /// <param name="timeStart">Timespan starting date</param>
    /// <param name="timeEnd">Timespan ending date</param>
    /// <param name="timeStep">Interval of time where a new unitOfMeasure is created</param>
    /// <param name="costStep">The cost applied to all unitOfMeasure created between the 2 dates</param>
    /// <param name="fixedCost">Set a fixed cost that is always added to the final amount</param>
    /// <returns></returns>
    public static int GetPriceOnTimeSteps(DateTime timeStart, DateTime timeEnd, float timeStep, int costStep, int fixedCost = 0)
    {
        return GetPriceOnTimeSteps(timeEnd - timeStart, timeStep, costStep, fixedCost);
    }

    /// <summary>
    /// Get a price based on the timeSpan specified andd on the fixed cost and cost step.
    /// NB: Unit of Measure referes to timestep not to the cost type
    /// </summary>
    /// <param name="timeSpan">Time to find price</param>
    /// <param name="timeStep">Interval of time where a new unitOfMeasure is created</param>
    /// <param name="costStep">The cost applied to all unitOfMeasure created between the 2 dates</param>
    /// <param name="fixedCost">Set a fixed cost that is always added to the final amount</param>
    /// <returns></returns>
    public static int GetPriceOnTimeSteps(TimeSpan timeSpan, float timeStep, int costStep, int fixedCost = 0)
    {
        // Each started timeStep is charged in full. With 125 s, a timeStep of 60, a costStep of 10
        // and a fixedCost of 5, the result is ceil(2.08)=3, so 3*10+5=35. An end time 30 s in the
        // past gives ceil(-0.5)=0, so the price is fixedCost alone.
        return Mathf.CeilToInt((float)timeSpan.TotalSeconds / timeStep) * costStep + fixedCost;
    }

    /// <summary>
    /// Async download sprite from the web at the given url.
    /// Callbcak will be called on Success and also fallback will be set on the referenced Image.
    /// </summary>
    /// <param name="url">Address for the image Resource</param>
    /// <param name="obj">An AnyObject where to get the Coroutine</param>
    /// <param name="callback">CallBack</param>
    /// <param name="fallback">A Fallback sprite to show if the download fails</param>
    /// <param name="uiToSet">The Image to set</param>
    public static void LoadSpriteFromUrl(string url, MonoBehaviour obj, Action<Sprite> callback = null, Sprite fallback = null, Image uiToSet = null, Action errorCallBack = null)
    {
        // The coroutine runs on obj, so it stops if obj is disabled or destroyed.
        obj.StartCoroutine(LoadSpriteFromUrlCO(url, obj, uiToSet, callback, fallback, errorCallBack));
    }

    /// <summary>
    /// Coroutine that perform the download Request on the web for the given URL
    /// </summary>
    /// <param name="url">Address for the image Resource</param>
    /// <param name="obj">An AnyObject where to get the Coroutine</param>
    /// <param name="callback">CallBack</param>
    /// <param name="fallback">A Fallback sprite to show if the download fails</param>
    /// <param name="uiToSet">The Image to set</param>
    /// <returns></returns>
    private static IEnumerator<MonoBehaviour> LoadSpriteFromUrlCO(string url, MonoBehaviour obj, Image uiToSet, Action<Sprite> callback, Sprite fallback, Action errorCallBack)
    {
        Debug.Log("Download texture from URL: '" + url + "'.");
        WWW www = new WWW(url);
        while (!www.isDone)
        {
            yield return null;
        }

        // The fallback is kept when the request errors or yields no texture, and the callback then
        // receives the fallback, which may be null. On error, errorCallBack runs first, then
        // uiToSet and the callback are still applied.
        Sprite sprite = fallback;
        // Each read of www.texture makes a new texture, so it is read once.
        var texture = www.texture;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("ERROR Download texture from URL: '" + url + "'.\n" + www.error);
            if(errorCallBack != null)
            {
                errorCallBack();
            }
        }
        else
        {
            if (texture != null)
            {
                Debug.Log("Download texture DONE\nURL: '" + url + "'.");
            }
            else
            {
                Debug.Log("Download texture returned null\nURL: '" + url + "'.");
            }
        }

        if (string.IsNullOrEmpty(www.error) && texture != null)
        {
            // The pivot is set to the bottom-left corner, not the centre.
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        }
        if (uiToSet != null)
        {
            uiToSet.sprite = sprite;
        }

        if(callback != null)
        {
            callback(sprite);
        }

        www.Dispose();
        yield break;
    }

    public static string GetTimerUTCTo(DateTime t, bool withSign = true, TimerFormat format = TimerFormat.Default)
    {
        // Compares against UtcNow, so t must be in UTC.
        return GetTimerTo((t - DateTime.UtcNow), withSign, format);
    }

    public static string GetTimerTo(DateTime t, bool withSign = true, TimerFormat format = TimerFormat.Default)
    {
        // Compares against local Now, so t must be local time.
        return GetTimerTo((t - DateTime.Now), withSign, format);
    }

    public static string GetTimerTo(float countDown, bool withSign = true, TimerFormat format = TimerFormat.Default)
    {
        // Fractional seconds are truncated, so 59.9 is shown as 59 s.
        return GetTimerTo((new TimeSpan(0, 0, 0, (int)countDown)), withSign, format);
    }

    public static string GetTimerTo(TimeSpan timeSpan, bool withSign = true, TimerFormat format = TimerFormat.Default)
    {
        string d = LocalizedString.GetText("lbl_tr_d");
        string h = LocalizedString.GetText("lbl_tr_h");
        string m = LocalizedString.GetText("lbl_tr_m");
        string s = LocalizedString.GetText("lbl_tr_s");
        // The "- " prefix is added when the span is zero or positive. Negative spans get no
        // prefix, and every part is shown with Abs, so the direction is lost.
        string sign = withSign && Mathf.Sign((int)timeSpan.TotalSeconds) >= 0 ? "- " : string.Empty;
        bool hasDay = Mathf.FloorToInt((float)timeSpan.TotalDays) == 0 ? false : true;
        bool hasHours = Mathf.FloorToInt((float)timeSpan.TotalHours) == 0 ? false : true;
        bool hasMinutes = Mathf.FloorToInt((float)timeSpan.TotalMinutes) == 0 ? false : true;
        bool hasSeconds = Mathf.FloorToInt((float)timeSpan.TotalSeconds) == 0 ? false : true;

        switch (format)
        {
            // Shows only the two largest units. With localized labels, 90 s gives "1m : 30s" and
            // 3700 s gives "1h : 01m".
            case TimerFormat.Default:
                if (hasDay)
                    sign += Mathf.Abs(timeSpan.Days) + d + " : " + Mathf.Abs(timeSpan.Hours) + h;
                else if (hasHours)
                    sign += Mathf.Abs(timeSpan.Hours) + h + " : " + Mathf.Abs(timeSpan.Minutes).ToString("00") + m;
                else if (hasMinutes)
                    sign += Mathf.Abs(timeSpan.Minutes) + m + " : " + Mathf.Abs(timeSpan.Seconds).ToString("00") + s;
                else
                    sign += Mathf.Abs(timeSpan.Seconds) + s;
                break;

            // Shows every non-zero unit, and seconds only when there are no days. For example,
            // 3725 s gives "1h : 02m : 05s".
            case TimerFormat.Extended:
                sign += (hasDay ? Mathf.Abs(timeSpan.Days) + d + " : " : string.Empty) +
                    (hasHours ? Mathf.Abs(timeSpan.Hours) + h + " : " : string.Empty) +
                    (hasMinutes ? Mathf.Abs(timeSpan.Minutes).ToString("00") + m + " : " : string.Empty) +
                    (!hasDay ? Mathf.Abs(timeSpan.Seconds).ToString("00") + s : string.Empty);
                break;

            // Hours and days are dropped, so 3725 s gives "02:05".
            case TimerFormat.CompactMS:
                sign += Mathf.Abs(timeSpan.Minutes).ToString("00") + ":" + Mathf.Abs(timeSpan.Seconds).ToString("00");
                break;

            // Uses total hours, so spans over a day keep counting hours. For example, 26.5 h gives
            // "26h30m" with lowercased labels.
            case TimerFormat.TotalHM:
                sign += Mathf.Abs((int)timeSpan.TotalHours).ToString("00") + h.ToLower() + Mathf.Abs(timeSpan.Minutes).ToString("00") + m.ToLower();
                break;
        }

        return sign;
    }

    /// <summary>
    /// Only ASCII digits 0 to 9 are removed. Other characters, including other numeral forms, are
    /// kept.
    /// </summary>
    public static string RemoveNumbers(string text)
    {
        string stripped = string.Empty;
        for (int i = 0; i < text.Length; ++i)
        {
            if (text[i] < '0' ||
                text[i] > '9')
            {
                stripped += text[i];
            }
        }

        return stripped;
    }

    /// <summary>
    /// Create a string where the counter is incremented, the counter is passed and modified as reference
    /// </summary>
    /// <param name="seed">The single Char to duplicate</param>
    /// <param name="counter">start from 0, the counter that is incremented</param>
    /// <param name="start">Default Not to be used. Start of the cycle</param>
    /// <param name="max">Default 3. Counter limit in the string cycle before looping back</param>
    /// <returns></returns>
    public static string StringIncremental(string seed, ref int counter, int start = 1, int max = 3)
    {
        // With the defaults, the first call (counter 0) returns an empty string. After that the
        // output cycles through 1, 2 and 3 copies of seed, because counter 4 resets to start.
        if (counter == max + 1)
        {
            counter = start;
        }

        string newTxt = string.Empty;
        for (int i = counter; i > 0; --i)
        {
            newTxt += seed;
        }
        counter++;
        return newTxt;
    }

    /// <summary>
    ///  To convert a float time to a normalized string
    /// </summary>
    /// <param name="time">Time a ricevere in decimale con tre cifre</param>
    /// <returns>e.g. 78,970 -> 1:18.970</returns>
    public static string FloatTimeToString(float time)
    {
        // 78.97 gives 1 minute and 18 seconds, and the fraction is rounded up to 970 ms, giving
        // "1:18.970". Abs on every part drops the sign of a negative time.
        int minutes = Mathf.FloorToInt(time / 60);
        int seconds = Mathf.FloorToInt(time % 60);
        float fraction = time * 1000;
        int miliseconds = Mathf.CeilToInt(fraction % 1000);
        return string.Format("{0}:{1:00}.{2:000}", Mathf.Abs(minutes), Mathf.Abs(seconds), Mathf.Abs(miliseconds));
    }

    /// <summary>
    /// Instantiaje a GameObject as a child of the specified parent with the Transform data passed
    /// </summary>
    public static GameObject InstantiateAsChild(GameObject prefab, Transform parent, Vector3 localPosition = default(Vector3), Quaternion localRotation = default(Quaternion),  bool oneScale = false)
    {
        var clone = UnityEngine.Object.Instantiate(prefab);
        // The object is reparented first, so the local position and rotation are set relative to
        // parent. Scale keeps whatever reparenting produced unless oneScale is set. A rotation left
        // at its default (all zero) is no rotation.
        clone.transform.SetParent(parent);
        clone.transform.localPosition = localPosition;
        clone.transform.localRotation = localRotation.Equals(default(Quaternion)) ? Quaternion.identity : localRotation;
        if (oneScale)
            clone.transform.localScale = Vector3.one;
        return clone;
    }

    /// <summary>
    /// Depth-first and pre-order, with parent itself excluded. The list is appended to, never
    /// cleared.
    /// </summary>
    public static void GetALLChilds(Transform parent, List<GameObject> list)
    {
        foreach (Transform child in parent)
        {
            list.Add(child.gameObject);
            GetALLChilds(child, list);
        }
    }

    [Obsolete("Obsolete, use transform.DestroyChilds")]
    public static void DestroyAllChilds(Transform parent)
    {
        DestroyAllChilds(parent, 0);
    }

    [Obsolete("Obsolete, use transform.DestroyChilds")]
    public static void DestroyAllChilds(Transform parent, int start)
    {
        // Iterates from the last child down to start, so children with an index below start are
        // kept.
        for (int i = parent.childCount - 1; i >= start; --i)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The template is activated so that its clones start active. The height is always set from the
    /// last clone, which assumes all rows are the same height.
    /// </summary>
    public static void InstantiateGuiList<T>(GameObject item, GameObject container, int quantity, Action<T, int> callback)
    {
        container.transform.DestroyChilds();
        item.SetActive(true);

        GameObject newItem = null;
        for (int i = 0; i < quantity; i++)
        {
            newItem = UtilClass.InstantiateAsChild(item, container.transform, oneScale: true);
            callback(newItem.GetComponent<T>(), i);
        }
        var contRt = container.GetComponent<RectTransform>();

        if (quantity > 0)
        {
            var itemRt = newItem.GetComponent<RectTransform>();
            // The height is n rows plus the gaps between them. For example, 3 rows of 100 with a
            // spacing of 10 give 320. The container needs a VerticalLayoutGroup when quantity is
            // above 0.
            contRt.sizeDelta = new Vector2(contRt.sizeDelta.x, itemRt.sizeDelta.y * quantity + container.GetComponent<VerticalLayoutGroup>().spacing * (quantity - 1));
        }
        else
        {
            contRt.sizeDelta = new Vector2(contRt.sizeDelta.x, 0);
        }

    }

    /// <summary>
    /// The first child is the template. It is kept, reused as row 0, and cloned for the remaining
    /// rows, so the container must have at least one child. With quantity 0 the template is hidden
    /// and the height is set to 0.
    /// </summary>
    public static void InstantiateGuiList<T>(this GameObject container, int quantity, Action<T, int> callback)
    {
        container.transform.DestroyChilds(1);

        var item = container.transform.GetChild(0).gameObject;
        var contRt = container.GetComponent<RectTransform>();

        if (quantity > 0)
        {
            item.SetActive(true);

            GameObject newItem = null;
            for (int i = 0; i < quantity; i++)
            {
                if ( i == 0)
                {
                    newItem = container.transform.GetChild(0).gameObject;
                }
                else
                {
                    newItem = UtilClass.InstantiateAsChild(item, container.transform, oneScale: true);
                }
                callback(newItem.GetComponent<T>(), i);
            }

            if (quantity > 0)
            {
                var itemRt = newItem.GetComponent<RectTransform>();
                contRt.sizeDelta = new Vector2(contRt.sizeDelta.x, itemRt.sizeDelta.y * quantity + container.GetComponent<VerticalLayoutGroup>().spacing * (quantity - 1));
            }
            
        }
        else
        {
            item.SetActive(false);
            contRt.sizeDelta = new Vector2(contRt.sizeDelta.x, 0);
        }
    }
}
