using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row view for one leaderboard entry; Select turns on the highlight.
/// </summary>
public class LeaderboardPrefab : MonoBehaviour
{
    [Header("References")]
    public Text posText;
    public Text nameText;
    public Text scoreText;

    public Image selector;

    [Header("Sprites")]
    public Sprite selectorSprite;

    [Header("Colors")]
    public Color selectorColor = Color.white;
    public Color selectedTextColor = Color.black;

    /// <summary>
    /// Sets the selector's colour and sprite before activating it, and gives all three texts one
    /// shared colour so they stay readable on the selector.
    /// </summary>
    public void Select() {
        selector.color = selectorColor;
        selector.sprite = selectorSprite;

        posText.color = scoreText.color = nameText.color = selectedTextColor;

        selector.gameObject.SetActive(true);
    }
}
