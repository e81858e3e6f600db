using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Connection-error popup over everything else. Its button runs the actions added to onErrorActionClick
/// (each one once), usually OnConnectionErrorActionClick, which restarts the game from the login scene.
/// Lives on the persistent managers object.
/// </summary>
public class PopUpErrorHandler : MonoBehaviour
{
    public static PopUpErrorHandler instance;

    public static Action onErrorActionClick;

    public GameObject panel;
    public Text lbl_title;
    public Text lbl_message;
    public Text lbl_button;
    public Button button;

    void Awake()
    {
        instance = this;
        panel.SetActive(false);
        button.onClick.AddListener(ErrorButtonClick);
    }

    public void ShowErrorMessage(string titleKey, string msgKey, string btnKey)
    {
        Debug.Log("[POPUP ERROR HANDLER] " + titleKey + ": " + msgKey);
        lbl_title.text = LocalizedString.GetText(titleKey);
        lbl_message.text = LocalizedString.GetText(msgKey);
        lbl_button.text = LocalizedString.GetText(btnKey);
        panel.SetActive(true);
    }

    public void ErrorButtonClick()
    {
        panel.SetActive(false);

        Action actions = onErrorActionClick;
        onErrorActionClick = null;
        if (actions != null)
        {
            // The same handler may have been added once per error: run it once.
            foreach (Delegate action in actions.GetInvocationList().Distinct())
            {
                ((Action)action)();
            }
        }
    }

    /// <summary>
    /// Retry after a connection error: the game starts again from the login scene.
    /// </summary>
    public static void OnConnectionErrorActionClick()
    {
        Debug.Log("[POPUP ERROR HANDLER] Connection error, restarting.");
        StartManager.RestartApplication();
    }
}
