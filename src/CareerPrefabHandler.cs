/*
 * Fills one city button. The completion label always reads against four, and the check mark is
 * only switched on, at exactly four wins. The lock overlay showing the needed level appears while
 * PlayerData.Instance.level is below lockLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CareerPrefabHandler : MonoBehaviour {

    [Header("BUTTON REFERENCE")]
    public Text lbl_Title;
    public Text lbl_complete;
    public Image img_City;
    public Image img_Block;
    public Text lbl_Level;
    public GameObject img_check;
    public CareerCityData Data;

    public void InitializeBtn(CareerCityData _Data,int completedRaces,int lockLevel)
    {
        Data = _Data;
        lbl_Title.text = Data.name;
        lbl_complete.text = LocalizedString.GetText("lbl_completed") + " " + completedRaces+"/4";
        if (completedRaces == 4)
        {
            img_check.SetActive(true);
        }
        img_City.sprite = Resources.Load<Sprite>("Img/Pulsanti/Citta/Mappe/" + Data.icon);
        if (PlayerData.Instance.level < lockLevel)
        {
            img_Block.gameObject.SetActive(true);
            lbl_Level.text = lockLevel.ToString();
        }
        else 
        {
            img_Block.gameObject.SetActive(false);
        }
    }
}
