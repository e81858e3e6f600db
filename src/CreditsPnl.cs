using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.Json;

/// <summary>
/// Credits panel of the player screen: SetCredits opens it with the credit lines of Resources "Credits"
/// (a JSON list of lines).
/// </summary>
public class CreditsPnl : MonoBehaviour
{
    public static CreditsPnl Instance;

    public GameObject panel;
    public Text lbl_credits;
    public Button btnClose;

    void Awake()
    {
        Instance = this;
        panel.SetActive(false);
        btnClose.onClick.AddListener(CloseClick);
    }

    public void SetCredits()
    {
        AudioManager.playEffect("Click_Navigation");
        TextAsset asset = Resources.Load<TextAsset>("Credits");
        lbl_credits.text = asset != null ? string.Join("\n", PlayFabSimpleJson.DeserializeObject<List<string>>(asset.text)) : string.Empty;
        panel.SetActive(true);
    }

    public void CloseClick()
    {
        AudioManager.playEffect("Click_Back");
        panel.SetActive(false);
    }
}
