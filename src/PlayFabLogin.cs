/*
 * Holds PlayFab login callbacks that only write to the Unity console: a success message, or a
 * warning followed by the error's report.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class PlayFabLogin : MonoBehaviour
{
    public void Start()
    {
    }

    void OnLoginSuccess(LoginResult result)
    {
        Debug.Log("Congratulations, you made your first successful API call!");
    }

    void OnLoginFailure(PlayFabError error)
    {
        Debug.LogWarning("Something went wrong with your first API call.  :(");
        Debug.LogError("Here's some debug information:");
        // The detailed report is logged after the two summary lines.
        Debug.LogError(error.GenerateErrorReport());
    }
}
