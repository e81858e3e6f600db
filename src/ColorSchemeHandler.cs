/*
 * Holds the inspector colours for text, currencies and rarities, shared through a static Instance
 * that is set in Start, so it stays null for code running before then.
 */
using UnityEngine;

public class ColorSchemeHandler : MonoBehaviour {

    [Header("Text")]
    public Color NormalText;
    public Color SelectedText;
    public Color Vips_Text;
    public Color Title_Text;

    [Header("Currency")]
    public Color Color_Soft_Currency;
    public Color Color_Hard_Currency;
    public Color Color_Premium_Currency;

    [Header("Rarity")]
    public Color Color_Common;
    public Color Color_UnCommon;
    public Color Color_Rare;
    public Color Color_SuperRare;

    public static ColorSchemeHandler Instance;

    // Use this for initialization
    void Start () {
        Instance = this;
	}
	
}
