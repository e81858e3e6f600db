/*
 * Fills one championship bar button: it keeps the data, shows its name and loads the icon sprite
 * from Resources/Img/Pulsanti/Campionati by icon name. CareerMenuHandler swaps its background
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CareerChampionshipBarButtonHandler : MonoBehaviour
{
    public CareerChampionshipData Data;
    public Image icon;
    public Image backGround;
    public Text title;
    public Sprite selectedImg;
    public Sprite notSelectedImg;

    public void InitializeBtn(CareerChampionshipData _Data)
    {
        Data = _Data;
        title.text = Data.name;
        icon.sprite = Resources.Load<Sprite>("Img/Pulsanti/Campionati/" + Data.icon);
    }
}
