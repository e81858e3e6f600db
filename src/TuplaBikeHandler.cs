using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bike row of the garage list: rider and model, bike level or lock, a highlight on the selected bike and
/// a badge on a bike just won. BikeMenuHandler sets its Button's listener.
/// </summary>
public class TuplaBikeHandler : MonoBehaviour
{
    public BikeData data;

    public Text Name;
    public Text Model;
    public Text Level;
    public GameObject Selected;
    public GameObject Locked;
    public GameObject NewBadge;

    public void SetTuplaBike(BikeData bike, string selectedBikeId)
    {
        data = bike;
        bool owned = PlayerData.Instance.PlayerBikes.ContainsKey(bike.ID);

        Name.text = bike.name + " " + bike.surname;
        Model.text = bike.manufacturerName + " " + bike.modelName;
        Level.text = owned && PlayerBikeXpData.objectList.ContainsKey(bike.ID) ? PlayerBikeXpData.objectList[bike.ID].bike_lvl.ToString() : string.Empty;
        Selected.SetActive(bike.ID == selectedBikeId);
        Locked.SetActive(!owned);
        NewBadge.SetActive(BikeData.newBikes.Contains(bike.ID));
    }
}
