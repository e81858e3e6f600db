/*
 * On enable, it shows a loading indicator, clears the list and requests up to friendsLimit
 * friends. The callback adds one row per friend, asks for each profile picture, sizes the holder
 * and removes the loading indicator whether the request succeeded or failed. The invite button
 * opens an app invite.
 */
using System;
using UnityEngine;
using SA.Facebook;
using SA.iOS.Social;
using Facebook.Unity;

public class FriendHandler : MonoBehaviour
{
    public bool IsFrindsInfoLoaded;
    public GameObject friendPrefab;
    public RectTransform scrollviewHolder;
    public int friendsLimit = 5;
    public int listSpacing = 10;
    public int listItemHeight = 50;
    public string appleId = "https://itunes.apple.com/us/app/sample-app/id1000000000";
    public string androidId = "https://play.google.com/store/apps/details?id=com.example.sampleapp";

    void OnEnable()
    {
        // Paired with removeLoading at the end of OnFriendsDataLoaded, which runs on both success
        // and failure.
        MenuNavigationManager.Instance.addLoading();
        ClearList();
        SA_FB.GraphAPI.GetFriends(friendsLimit, OnFriendsDataLoaded);
    }

    private void ClearList()
    {
        for (int i = scrollviewHolder.childCount - 1; i >= 0; i--)
        { 
            Destroy(scrollviewHolder.GetChild(i).gameObject);
        }
    } 

    private void OnFriendsDataLoaded(SA.Facebook.SA_FB_GraphFriendsListResult res)
    {
        if (res.IsSucceeded)
        {
            // Height starts at -10 and grows by listItemHeight plus listSpacing per friend: 3
            // friends at 50 and 10 give 170.
            int posY = -10;
            foreach (SA.Facebook.SA_FB_User user in res.Users)
            {
                GameObject friendRow = Instantiate(friendPrefab, scrollviewHolder);
                friendRow.GetComponent<FriendPrefab>().SetFriendName(user.Name);
                // The image URL arrives later. friendRow is declared inside the loop, so each
                // callback updates its own row, unless ClearList has destroyed it by then.
                user.GetProfileURL(SA_FB_ProfileImageSize.Album, (string imgUrl) =>
                {
                    if (friendRow) friendRow.GetComponent<FriendPrefab>().SetFriendImageUrl(imgUrl);
                });
                posY += listItemHeight + listSpacing;
            }

            scrollviewHolder.sizeDelta = new Vector2(scrollviewHolder.sizeDelta.x, posY);

            // Set only on success and never cleared in this class.
            IsFrindsInfoLoaded = true;
        }
        else
        {
            Debug.Log("[FRIEND HANDLER] Ops, friends data load failed, something was wrong: " + res.Error);
        }

        MenuNavigationManager.Instance.removeLoading();
    }

    public void OnFriendsInviteClick()
    {
        // The app link comes from androidId, and the result callback does nothing with the
        // outcome.
        FB.Mobile.AppInvite(
            new Uri(androidId),
            new Uri("http://i.imgur.com/zkYlB.jpg"),
            callBack);
    }

    private void callBack(IAppInviteResult result)
    {
        // Do Nothing....
    }
}
