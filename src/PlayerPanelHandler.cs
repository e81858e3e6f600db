using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

/// <summary>
/// Class used to handle Profile settings button events and GUI changes 
/// </summary>
public class PlayerPanelHandler : MonoBehaviour
{
    [Header("PLAYER INFO")]
    public Text txt_playerName;
    public GameObject btn_Facebook_Login;
    public Image img_PlayerIcon;
    public Text txt_IDPlayfab;

    [Header("SETTINGS")]
    //barra inferior
    public GameObject btn_Facebook_LogOut;
    public Image btn_Music;
    public Image btn_SFX;
    public GameObject btn_Credits;
    // SPRITES
    public Sprite MusicOn;
    public Sprite MusciOff;
    public Sprite SFXOn;
    public Sprite SFXOff;
    public GameObject restoreBtn;

    [Header("ACHIVEMENTS")]
    public GameObject btn_achivements;

    [Header("BARRA")]
    //barra superior
    public GameObject btn_Leaderboard;
    public GameObject btn_Achievements;
    public GameObject btn_Settings;

    [Header("PANEL")]
    //paneles delan
    public GameObject pnl_Leaderboard;
    public GameObject pnl_Achievements;

    [Header("GRAFICA")]
    public Sprite spr_selected;
    public Sprite spr_unselected;

    public Image btnGamecenter;
    public Sprite btnGamecenterIOS;
    public Sprite btnGamecenterAndroid;

    [Header("MORE GAMES")]
    public GameObject moreGamesPanel;
    /// <summary>
    /// Runs on class initialization
    /// </summary>
    void Awake()
    {
        //El panel de achivements siempre estara activo

        btn_achivements.SetActive(true);
        // The Android Game Center sprite is always used here, whatever the platform.
        btnGamecenter.sprite = btnGamecenterAndroid;

        restoreBtn.SetActive(false);

        //Se cambia el texto con el nombre que haya seleccionado el usuario.
        txt_playerName.text = PlayerData.Instance.name;
        if (FacebookManager.IsAuthenticated)
        {
            BarraManager.SetProfileImg(PlayerData.Instance.profileImage);
            btn_Facebook_Login.SetActive(false);
            btn_Facebook_LogOut.SetActive(true);
        }
        else
        {
            btn_Facebook_Login.SetActive(true);
            btn_Facebook_LogOut.SetActive(false);
        }

        //Se pone la ID del player
        txt_IDPlayfab.text = "ID: " + PlayerData.Instance.playerId;

        //Segun la main options se reproducen los sfx y la musica o no.
        if (PlayerPrefs.GetInt("sfx_volume", 1) > 0)
        {
            btn_SFX.sprite = SFXOn;
        }
        else
        {
            btn_SFX.sprite = SFXOff;
        }
        if (PlayerPrefs.GetInt("music_volume", 1) > 0)
        {
            btn_Music.sprite = MusicOn;
        }
        else
        {
            btn_Music.sprite = MusciOff;
        }

        //Haciendo clic para mostrar el panel de achivement
        AchiveClick();

    }
    /// <summary>
    /// Runs on Scene Activation
    /// </summary>
    void OnEnable()
    {
        // Check if player is logged in with facebook already
        // (can happen if they tapped notification)
        if (FacebookManager.IsAuthenticated)
        {
            btn_Facebook_Login.SetActive(false);
        }

    }

    private void SetOption()
    {

        //comprobamos si tiene la session en el facebook si es caso lo mostramos si no lo ocultaos
        if (FacebookManager.IsAuthenticated)
        {
            btn_Facebook_Login.SetActive(false);
            btn_Facebook_LogOut.SetActive(true);
        }
        else
        {
            btn_Facebook_Login.SetActive(true);
            btn_Facebook_LogOut.SetActive(false);
        }
    }

    /// <summary>
    /// comportamiento del boton de logout de facebook, pide confirmacion.
    /// </summary>
    public void LogOutFBClick()
    {
        // Logout runs only after confirmation. The loading overlay is added first, then the
        // Facebook SDK logs out, then local data is reset and the account unlinked.
        PopUpHandler.ActivatePopup("lbl_facebooklogout_title", "lbl_facebooklogout_text", null, "lbl_facebooklogout_cancel", null, "btn_confirm", () =>
        {
            MenuNavigationManager.Instance.addLoading();
            SA.Facebook.SA_FB.LogOut();
            onLogoutFb();
        }, false);


    }

    /// <summary>
    /// comportamiento panel opciones de logout facebook.
    /// </summary>
    public void onLogoutFb()
    {
        Debug.Log("OptionMenuManager onlogout ");

        FacebookManager.ResetUserData();
        // The name, profile image and buttons are refreshed only after the unlink callback, so
        // they reflect the unlinked account.
        PlayfabManager.UnlinkFacebook(() =>
        {
            SetOption();
            // refresh interface
            txt_playerName.text = PlayerData.Instance.name;
            BarraManager.SetProfileImg(PlayerData.Instance.profileImage);
        });

    }

    /// <summary>
    /// Comportamiento panel opciones de login facebook.
    /// </summary>
    public void LoginFacebookClick()
    {
        // The handler is subscribed before the link starts so the user data change is not missed.
        // OnLoginFb removes it again; a second tap does not add it twice.
        FacebookManager.OnUserDataChanged -= OnLoginFb;
        FacebookManager.OnUserDataChanged += OnLoginFb;
        PlayfabManager.FacebookLinkExecute();
    }

    /// <summary>
    /// Method that is called after a successful facebook login
    /// to actually set the interface accordingly.
    /// </summary>
    public void OnLoginFb()
    {
        FacebookManager.OnUserDataChanged -= OnLoginFb;
        SetOption();
        txt_playerName.text = PlayerData.Instance.name;
        BarraManager.SetProfileImg(PlayerData.Instance.profileImage);
    }

    //Panel leaderboard, Es la primera vez que entra en este panel.
    public void LeaderClick()
    {
        AudioManager.playEffect("Click_Navigation");

        pnl_Leaderboard.SetActive(true);
        pnl_Achievements.SetActive(false);

        btn_Leaderboard.GetComponent<Image>().sprite = spr_selected;
        btn_Achievements.GetComponent<Image>().sprite = spr_unselected;
        btn_Settings.GetComponent<Image>().sprite = spr_unselected;
    }

    //Click en la pestaña de achivements se tiene que mostrar mientras tento la depuracion de este panel.
    public void AchiveClick()
    {
        AudioManager.playEffect("Click_Navigation");
        pnl_Leaderboard.SetActive(false);
        pnl_Achievements.SetActive(true);

        btn_Leaderboard.GetComponent<Image>().sprite = spr_unselected;
        btn_Achievements.GetComponent<Image>().sprite = spr_selected;
        btn_Settings.GetComponent<Image>().sprite = spr_unselected;
    }

    public void SettingsClick()
    {
        AudioManager.playEffect("Click_Navigation");
        pnl_Leaderboard.SetActive(false);
        // Both tab panels are hidden. The settings content is not activated here.
        pnl_Achievements.SetActive(false);

        btn_Leaderboard.GetComponent<Image>().sprite = spr_unselected;
        btn_Achievements.GetComponent<Image>().sprite = spr_unselected;
        btn_Settings.GetComponent<Image>().sprite = spr_selected;
    }

    public void ClosePanel(GameObject panel)
    {
        AudioManager.playEffect("Click_Back");
        panel.SetActive(false);
    }

    public void GamecenterClick()
    {
        GlobalGooglePlayManager.instance.ShowAchievementsUI();
    }

    public void OpenPanel(GameObject panel)
    {
        panel.SetActive(true);
    }
    //btn (creditsbtn)
    public void CreditsClick()
    {
        //nos vamos al panel de lo que gestiona los creditos para presentarlos , se llama al metodo de setCredits
        CreditsPnl.Instance.SetCredits();

    }

    /// <summary>
    /// Click al boton de los efecto, activarlos o desactivarlos.
    /// </summary>
    public void SFXClick()
    {
        if (PlayerPrefs.GetInt("sfx_volume", 1) > 0)
        {
            PlayerPrefs.SetInt("sfx_volume", 0);
            btn_SFX.sprite = SFXOff;
        }
        else
        {
            PlayerPrefs.SetInt("sfx_volume", 1);
            btn_SFX.sprite = SFXOn;
        }

        AudioManager.instance.UpdateAudioSettings();
    }
    /// <summary>
    /// Click al boton de musica, activar o desactivar.
    /// </summary>
    public void MusicClick()
    {
        //comprabacion al botton, muestra en pantalla si el botton esta activado o desativado
        if (PlayerPrefs.GetInt("music_volume", 1) > 0)
        {
            // se cambia la key en el playerpref
            PlayerPrefs.SetInt("music_volume", 0);
            //se cambia la grafica y se presenta de apagado
            btn_Music.sprite = MusciOff;
            //metodo para parar la musica
            AudioManager.stopMusic();
            //se activa el metodo para que re-configure el audio
            AudioManager.instance.UpdateAudioSettings();
        }
        else
        {
            ///se cambia la key en el playerpref
            PlayerPrefs.SetInt("music_volume", 1);
            //cambiamos el objeto del botton a encendido
            btn_Music.sprite = MusicOn;
            //metodo para que se re-calculen los settings de audio.
            AudioManager.instance.UpdateAudioSettings();
            //metodo para que se encienda la musica
            AudioManager.instance.accendiMusica();
        }
    }

    public void OnRestoreClick()
    {

    }

    public void OnMoreGamesClick()
    {
        // If a parent is inactive, activeInHierarchy reads false, so this call activates the
        // panel.
        moreGamesPanel.SetActive(!moreGamesPanel.activeInHierarchy);
    }
}
