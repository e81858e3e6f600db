using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic message popup with one or two buttons. Popups are queued and shown one at a time: a button runs
/// its action and closes the popup, then the next one shows. Lives on the persistent managers object.
/// </summary>
public class PopUpHandler : MonoBehaviour
{
    public static PopUpHandler instance;

    [Header("POPUP")]
    public GameObject panel;
    public Text lbl_title;
    public Text lbl_text;
    public Image img_icon;
    public Button btn1;
    public Text lbl_btn1;
    public Button btn2;
    public Text lbl_btn2;

    [Header("BIKE LEVEL UP")]
    public BikeLevelUpHandler popupLvlup;

    class PopupData
    {
        public string title;
        public string text;
        public Sprite icon;
        public string btn1;
        public Action act1;
        public string btn2;
        public Action act2;
    }

    static Queue<PopupData> queue = new Queue<PopupData>();
    static PopupData current;

    /// <summary>A popup is on screen.</summary>
    public static bool PopupActive { get { return current != null; } }

    /// <summary>More popups are waiting.</summary>
    public static bool PopupEnqued { get { return queue.Count > 0; } }

    void Awake()
    {
        instance = this;
        // Popups of an earlier start (restart) are dropped.
        queue.Clear();
        current = null;
        panel.SetActive(false);
        btn1.onClick.AddListener(Btn1Click);
        btn2.onClick.AddListener(Btn2Click);
    }

    /// <summary>
    /// title and text are localization keys or ready text. Without a first button label the popup gets an
    /// "lbl_ok" button; without a second label the second button is hidden. priority puts the popup first in
    /// the queue.
    /// </summary>
    public static void ActivatePopup(string title, string text, Sprite icon = null, string btn1 = null, Action act1 = null, string btn2 = null, Action act2 = null, bool priority = false)
    {
        Debug.Log("[POPUP HANDLER] Popup '" + title + "': " + text);
        PopupData data = new PopupData { title = title, text = text, icon = icon, btn1 = btn1, act1 = act1, btn2 = btn2, act2 = act2 };

        if (priority && queue.Count > 0)
        {
            List<PopupData> rest = new List<PopupData>(queue);
            queue.Clear();
            queue.Enqueue(data);
            foreach (PopupData p in rest)
            {
                queue.Enqueue(p);
            }
        }
        else
        {
            queue.Enqueue(data);
        }

        ShowNext();
    }

    /// <summary>
    /// Shows the bike level-up popup (BikeLevelUpHandler) with the new level; cb runs once it is shown.
    /// </summary>
    public static void ActivatePopupLvlup(int bikeLvl, string bikeId, Action cb)
    {
        Debug.Log("[POPUP HANDLER] Bike " + bikeId + " reached level " + bikeLvl);
        if (instance != null && instance.popupLvlup != null)
        {
            AudioManager.playEffect("LevelUp_Rider");
            instance.popupLvlup.SetNewLevel(bikeLvl);
        }
        if (cb != null)
        {
            cb();
        }
    }

    static void ShowNext()
    {
        if (current != null || queue.Count == 0 || instance == null)
        {
            return;
        }

        current = queue.Dequeue();
        instance.Show(current);
    }

    void Show(PopupData data)
    {
        lbl_title.text = LocalizedString.GetText(data.title);
        lbl_text.text = LocalizedString.GetText(data.text);

        img_icon.gameObject.SetActive(data.icon != null);
        if (data.icon != null)
        {
            img_icon.sprite = data.icon;
        }

        lbl_btn1.text = LocalizedString.GetText(string.IsNullOrEmpty(data.btn1) ? "lbl_ok" : data.btn1);

        btn2.gameObject.SetActive(!string.IsNullOrEmpty(data.btn2));
        if (!string.IsNullOrEmpty(data.btn2))
        {
            lbl_btn2.text = LocalizedString.GetText(data.btn2);
        }

        panel.SetActive(true);
    }

    public void Btn1Click()
    {
        Close(current != null ? current.act1 : null);
    }

    public void Btn2Click()
    {
        Close(current != null ? current.act2 : null);
    }

    void Close(Action action)
    {
        AudioManager.playEffect("Click_avanti");
        panel.SetActive(false);
        current = null;

        if (action != null)
        {
            action();
        }

        ShowNext();
    }
}
