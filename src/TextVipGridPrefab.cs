/*
 * Fills one cell of the VIP comparison grid with its label and tints the cell for the player's own
 * tier; the icon variant also loads a sprite from Resources.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextVipGridPrefab : MonoBehaviour {

    public Image Background;
    public UITextLocalized VipCellText;

    public Image Icon;
    
    public void SetPrefabTextVipGrid(string name, bool myLevel)
    {
        if (myLevel)
        {
            Background.color = new Vector4(1f, 1f, 1f, 0.3f);
        }
        if (myLevel)
        {
            VipCellText.color = Color.yellow;
        }
        VipCellText.loc_Text = name;

    }

    /// <summary>
    /// Unlike the text variant, this leaves the label color unchanged, so only the background marks
    /// the player's tier.
    /// </summary>
    public void SetPrefabIconVipGrid(string iconPath , string name, bool myLevel)
    {
        if (myLevel)
        {
            Background.color = new Vector4(1f, 1f, 1f, 0.3f);
        }
        Icon.sprite = Resources.Load<Sprite>(iconPath);
        VipCellText.loc_Text = name;

    }
}
