/*
 * Fills one friend row: the name is set first with the spinner shown, then an image URL starts a
 * download coroutine that puts the texture into the RawImage and hides the spinner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendPrefab : MonoBehaviour
{
   public RawImage Rimage; 
   public Text name;
   public GameObject Spinner;

   public void SetFriendName(string _name)
   {
       name.text = _name;
       Spinner.SetActive(true);
   }

    public void SetFriendImageUrl(string _IconURL)
    {
        StartCoroutine(LoadProfile(_IconURL));
        Spinner.SetActive(true);
    }
   
    IEnumerator LoadProfile(string url)
    {
        WWW www = new WWW(url);
        // Waits until the download finishes before the texture is assigned.
        yield return www;
        Rimage.texture = www.texture;
        // White removes any tint, so the picture shows in its own colors.
        Rimage.color = Color.white;
        Spinner.SetActive(false);
    }
}
