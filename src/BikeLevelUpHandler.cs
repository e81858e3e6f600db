/*
 * Shows this object with the new level number in its text, and hides it when closed.
 */
using UnityEngine;

using UnityEngine.UI;

public class BikeLevelUpHandler : MonoBehaviour
{
    public Text BikeLevl;

    public void SetNewLevel(int newLevel)
    {
        this.gameObject.SetActive(true);
        BikeLevl.text = newLevel.ToString();
    }

    public void CloseClick()
    {
        this.gameObject.SetActive(false);
    }
}
