using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Achievement reached" / "new rider" badge: badges queued by anyone play one after the other on the badge
/// panel, each for showTime seconds. Lives on the persistent managers object.
/// </summary>
public class BadgeEffectHandler : MonoBehaviour
{
    public class BadgeData
    {
        public string title;
        public Sprite icon;
        public string appstore;
        public string playstore;

        public BadgeData(string title, Sprite icon, string appstore = null, string playstore = null)
        {
            this.title = title;
            this.icon = icon;
            this.appstore = appstore;
            this.playstore = playstore;
        }
    }

    public static Queue<BadgeData> badgesToPlay = new Queue<BadgeData>();

    /// <summary>Icon of the "new rider" badge.</summary>
    public static Sprite BikeNewIcon;

    public Sprite bikeNewIcon;
    public GameObject badgePanel;
    public Text lbl_title;
    public Image img_icon;
    public float showTime = 3f;

    float timeLeft;

    void Awake()
    {
        BikeNewIcon = bikeNewIcon;
        badgePanel.SetActive(false);
    }

    void Update()
    {
        if (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0)
            {
                badgePanel.SetActive(false);
            }
            return;
        }

        if (badgesToPlay.Count > 0)
        {
            BadgeData badge = badgesToPlay.Dequeue();
            Debug.Log("[BADGE EFFECT HANDLER] " + badge.title);
            lbl_title.text = LocalizedString.GetText(badge.title);
            img_icon.sprite = badge.icon;
            badgePanel.SetActive(true);
            timeLeft = showTime;
        }
    }
}
