/*
 * Handles Facebook sign-in for the game through a singleton. Awake resets the loaded flags, sets
 * the app ID and initializes the SDK; OnInit then either logs in automatically through
 * StartManager or enables the login buttons. Connect and LinkWithFacebook start two login paths:
 * the first hands off to StartManager, and the second links the account's access token to PlayFab.
 * LoadLinkedUserData fetches the name, email and profile picture into static fields, and
 * SetPlayerData waits for game data before copying them into PlayerData and PlayFab and raising
 * OnUserDataChanged. Share posts localized text and an optional image to Facebook.
 */
using UnityEngine;
using SA.Facebook;
using SA.iOS.StoreKit;
using System.Collections;
using System.Collections.Generic;
using SA.CrossPlatform.Social;
using SA.Android.GMS.Base;
using SA.Foundation.Templates;
using Facebook.Unity.Settings;
using SA.Android.GMS.Auth.Api.SignIn;
using SA.Android.GMS.Auth;
using SA.Android.GMS.Auth.Api;
using Facebook.Unity;
using SA.iOS.AuthenticationServices;

public class FacebookManager : Singleton<FacebookManager>
{
    //#####################################################################################
    // INSPECTOR VARIABLES
    //#####################################################################################

    public string shareLocText = "lbl_share_text";
    public string shareLinkIOS = "https://itunes.apple.com/app/id0000000000";
    public string shareLinkAND = "https://play.google.com/store/apps/details?id=com.example.racinggame";
    public Texture2D shareImg;
    public Texture2D shareImgJpg;

    //#####################################################################################
    // VARIABLES
    //#####################################################################################
    #region [CLASS VARIABLES..........................................................................]
    public static string userName = string.Empty;
    public static string userEmail = string.Empty;
    public static string userImageUrl = string.Empty;

    /// <summary>
    /// Set only at the end of SetPlayerData, after the profile has been copied into PlayerData and
    /// PlayFab; ResetUserData and Awake clear it.
    /// </summary>
    public static bool IsUserInfoLoaded = false;
    /// <summary>
    /// Becomes true once the profile image request returns, even when no image came back, so it
    /// marks the fetch as done rather than an image as present.
    /// </summary>
    public static bool IsUserimage = false;

    public static Sprite userImage = null;

    /// <summary>
    /// Raised after SetPlayerData has copied the Facebook profile, so listeners can refresh what
    /// they show.
    /// </summary>
    public static System.Action OnUserDataChanged;
    #endregion

    public static bool IsAuthenticated
    {
        get
        {
            return SA.Facebook.SA_FB.IsLoggedIn;
        }
    }

    private void Awake()
    {
        IsUserInfoLoaded = false;
        IsUserimage = false;

        //Stopping all coroutines
        StopAllCoroutines();

        //Setting up the facebook app ID
        string appID = KeyMaster.getFacebookID;
        List<string> appIds = new List<string>();
        appIds.Add(appID);

        //Setting up Facebook App ID
        FacebookSettings.AppIds = appIds;

        //Initializing Facebook manager
        if (SA_FB.IsInitialized)
        {
            Debug.Log("[FACEBOOK MANAGER] Awake after restart, checking if facebook is already logged in.");
            // When the SDK is already initialized, Init is skipped and the login check runs at
            // once.
            OnInit();
        }
        else
        {
            Debug.Log("[FACEBOOK MANAGER] Awake, initializing facebook SDK.");
            // OnInit runs once initialization finishes; OnFocusChanged receives the SDK's focus
            // changes.
            SA_FB.Init(OnInit, OnFocusChanged);
        }
    }

    public static void Connect()
    {
        // Runs on the singleton because a static method cannot start a coroutine by itself.
        Instance.StartCoroutine(Instance.ConnectCoroutine());
    }

    IEnumerator ConnectCoroutine()
    {
        // Polls once per frame, so Connect may be called before initialization has finished.
        while (!SA_FB.IsInitialized)
        {
            yield return null;
        }

        Debug.Log("[FACEBOOK MANAGER] Facebook initiated, logging in.");
        SA_FB.Login(OnAuthCompleteLogin);
    }

    //#####################################################################################
    // PUBLIC API
    //#####################################################################################
    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    private static void LoginWithFacebook()
    {
        StartManager.LoginWithFacebook();
    }

    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    public static void LinkWithFacebook()
    {
        // Unlike Connect, this does not wait for initialization, and its result goes to
        // OnAuthCompleteLink, which links the account instead of logging in.
        SA_FB.Login(OnAuthCompleteLink);
    }

    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------  
    public static void LoadLinkedUserData(System.Action<SA_FB_Result> callback = null)
    {
        SA_FB.GetLoggedInUserInfo((result) =>
        {
            // The result is stored on the singleton before the optional caller callback sees it.
            Instance.OnUserDataLoaded(result);

            if (callback != null)
            {
                callback(result);
            }
        });

        Debug.Log("[FACEBOOK MANAGER] Loadin user data..");
    }
    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    public static void ResetUserData()
    {
        userName = string.Empty;
        userEmail = string.Empty;
        userImageUrl = string.Empty;
        userImage = null;

        IsUserInfoLoaded = false;
        IsUserimage = false;

    }
    //#####################################################################################
    // PRIVATE METHODS
    //#####################################################################################
    #region [CALLBACKS]
    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    private void OnInit()
    {
        // A session the SDK still holds logs the player straight in; otherwise the menu lets the
        // player choose how to log in.
        if (SA_FB.IsLoggedIn)
        {
            Debug.Log("[FACEBOOK MANAGER] Facebook logged in on initialization, automatic login...");
            LoginWithFacebook();
        }
        else
        {
            Debug.Log("[FACEBOOK MANAGER] Facebook not logged in on initialization, login buttons activated.");
            StartManager.ActivateLogins();
        }
    }

    void OnFocusChanged(bool focus)
    {
        // Pauses gameplay while the app is out of focus and restores normal speed when focus
        // returns.
        if (!focus)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    public void OnAuthCompleteLogin(SA_FB_Result result)
    {
        Debug.Log("[FACEBOOK MANAGER] Facebook logged in.");
        LoginWithFacebook();
    }

    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    static void OnAuthCompleteLink(SA_FB_LoginResult result)
    {
        // The login state is checked first, so a live session still links even if this result
        // reports failure.
        if (SA_FB.IsLoggedIn)
        {
            Debug.Log("[FBM] Facebook logged in as '"+result.UserId+"' now linking to playfab.");
            PlayfabManager.LinkFacebook(result.AccessToken.TokenString, false);
        }
        else if (result.IsFailed)
        {
            // A failed result without a session is handled as a cancel: the session is cleared and
            // the loading screen removed without a popup.
            Debug.Log("[FBM] Facebook not logged in, cancelled.");
            SA_FB.LogOut();
            MenuNavigationManager.Instance.removeLoading();
        }
        else
        {
            Debug.LogError("[FBM] Facebook logging in error: "+result.Error);
            // Any other outcome shows an error popup whose button calls OnFacebookError to close
            // the loading screen.
            PopUpHandler.ActivatePopup("lbl_facebookconnectionerror_title", "lbl_facebookconnectionerror_text", null, "lbl_facebookconnectionerror_btn", OnFacebookError);
        }
    }
    public static void OnFacebookError(){
        MenuNavigationManager.Instance.removeLoading();
    }
    //--------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------
    public void OnUserDataLoaded(SA_FB_GetUserResult result)
    {
        Debug.Log("[FACEBOOK MANAGER] User data loaded.");

        // On failure nothing is stored and only the loading screen is removed, so IsUserInfoLoaded
        // stays false.
        if (result.IsSucceeded)
        {
            Debug.Log("User data loaded");

            userName = result.User.Name;
            userEmail = result.User.Email;

            Debug.Log("[FACEBOOK MANAGER] Loading profile image...");
            // The URL and then the image are fetched one after another in nested callbacks;
            // SetPlayerData starts only from the innermost one.
            result.User.GetProfileURL(SA_FB_ProfileImageSize.large, url =>
            {
                userImageUrl = url;
                Debug.Log("[FACEBOOK MANAGER] Image URL is: " + userImageUrl);

                result.User.GetProfileImage(SA_FB_ProfileImageSize.large, img =>
                {
                    Debug.Log("[FACEBOOK MANAGER] Profile image GOT.");
                    // A null image leaves userImage as it was, but the data is still pushed on.
                    if (img)
                    {
                        Debug.Log("[FACEBOOK MANAGER] Profile image GOT with size " + img.width + " h = " + img.height);
                        userImage = img.ToSprite();
                    }
                    StartCoroutine(SetPlayerData());
                    IsUserimage = true;
                });
            });
        }
        else
        {
            Debug.Log("Opps, user data load failed, something was wrong");
            MenuNavigationManager.Instance.removeLoading();
        }
    }
    IEnumerator SetPlayerData()
    {
        Debug.Log("[FACEBOOK MANAGER] Waiting to set player data...");

        // When TutorialManager.Tutorial is false it waits for StartManager.LoadingDONE; otherwise
        // it waits until PlayFab is logged in, the catalog is loaded and StatsPlayfab holds at
        // least one entry.
        if (!TutorialManager.Tutorial)
        {
            while (!StartManager.LoadingDONE)
            {
                yield return null;
            }
        }
        else
        {
            while (!PlayfabManager.Instance.isLoggedIn || !DataManager.Instance.isCatagolLoaded || PlayerData.StatsPlayfab.Count == 0)
            {
                yield return null;
            }
        }

        // Analytics for user info
        AdvManager.Instance.SetUserInformation(SA.Facebook.SA_FB.CurrentUser);

        // Local data sync
        PlayerData.Instance.name = userName;
        PlayerData.Instance.email = userEmail;
        PlayerData.Instance.profileImage = userImage;
        PlayerData.Instance.ProfileImageUrl = userImageUrl;
        
        // Cloud data sync
        PlayfabManager.Instance.savePlayerData("profileImageUrl", PlayerData.Instance.ProfileImageUrl);
        PlayfabManager.SetNameFromFacebook();
        PlayfabManager.SetAvatarFromFacebook();
        
        IsUserInfoLoaded = true;

        if (OnUserDataChanged != null)
        {
            OnUserDataChanged.Invoke();
        }

		if (MenuNavigationManager.Instance)
			MenuNavigationManager.Instance.removeLoading();

        Debug.Log("[FACEBOOK MANAGER] Player data set!");
    }
    #endregion

    #region[PUBLIC METHODS]
    public static void Share()
    {
        UM_ShareDialogBuilder builder = new UM_ShareDialogBuilder();
        builder.SetText(LocalizedString.GetText(Instance.shareLocText));
        // The image is optional; without it only the localized text is shared, and the share
        // result is ignored.
        if(Instance.shareImgJpg != null)
        builder.AddImage(Instance.shareImgJpg);
        UM_SocialService.SharingClient.ShareToFacebook(builder, (result) =>
        {
        });
    }
    #endregion
}
