/*
 * Wraps sign-in and achievements from the UM_GameService client. Actions that need a signed-in
 * player run at once if isAuthenticated is set. Otherwise they start a sign-in, plus a coroutine
 * that checks the flag every frame and performs the action once it turns true. A failed sign-in
 * only logs, so waiting coroutines keep polling until some later sign-in succeeds. No shown code
 * resets isAuthenticated to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SA.CrossPlatform.GameServices;
using SA.Foundation.Templates;

public class GlobalGooglePlayManager : MonoBehaviour
{

    public static GlobalGooglePlayManager instance = null;
    bool isAuthenticated;
    public static bool eseguito;
    void Awake()
    {
        instance = this;

    }


    public void Connect()
    {
        Debug.Log("[GP] connect");
        UM_GameService.SignInClient.SingIn(ActionConnectionResultReceived);

    }


    private void ActionConnectionResultReceived(SA_Result result)
    {
        Debug.Log("[GP] ActionConnectionResultReceived " + result);
        // Only a successful result sets the flag that releases the waiting coroutines.
        if (result.IsSucceeded)
        {
            Debug.Log("[GP] Connected!");
            isAuthenticated = true;
        }
        else
        {
            Debug.Log("[GP]  Cnnection failed with code: " + result.Error.FullMessage);
        }
    }

    public void unlockAchivement(string id)
    {
        Debug.Log("[GP] unlockAchivement");
        if (isAuthenticated)
        {
            Debug.Log("[GP] isAuthenticated " + isAuthenticated);
            UM_GameService.AchievementsClient.Unlock(id, OnAchievementUpdated);
        } else
        {
            // Each unauthenticated call starts its own sign-in request and coroutine. If several
            // calls arrive before sign-in completes, each one unlocks afterwards.
            Connect();
            StartCoroutine(unlockAchivementRoutine(id));
        }
    }


    IEnumerator unlockAchivementRoutine(string id )
    {
        Debug.Log("[GP] unlockAchivementRoutine 1");
        while (!isAuthenticated)
        {
            yield return null;

        }
        Debug.Log("[GP] unlockAchivementRoutine 2");
        UM_GameService.AchievementsClient.Unlock(id, OnAchievementUpdated);
    }



    private void OnAchievementUpdated(SA_Result result)
    {
        Debug.Log("[GP]OnAchievementUpdated " + result.IsSucceeded);
    }


    public void ShowAchievementsUI()
    {

        if (isAuthenticated)
        {
            Debug.Log("[GP] ShowAchievementsUI " + isAuthenticated);
            UM_GameService.AchievementsClient.ShowUI();

        }
        else
        {
            Connect();
            StartCoroutine(ShowAchievementsUIRoutine());

        }

    }

    IEnumerator ShowAchievementsUIRoutine()
    {
        Debug.Log("[GP] ShowAchievementsUIRoutine 1");
        while (!isAuthenticated)
        {
            yield return null;
        }
        Debug.Log("[GP] ShowAchievementsUIRoutine 2");
        UM_GameService.AchievementsClient.ShowUI();
    }


}
