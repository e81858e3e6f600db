/*
 * Builds the player's equipped bike for a menu on Start; other code reaches it through the static
 * Instance to swap or remove it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadPlayerMenuBike : MonoBehaviour
{
	public static LoadPlayerMenuBike Instance;
	public BikeBuilder bikeBuilder;

	// Use this for initialization
	void Start ()
	{
		Instance = this;
		SetBike(PlayerData.Instance.EquippedBikeId, false);
	}

	public void ChangeBike(string bikeID, bool noRider = false)
	{
		SetBike(bikeID, noRider);
	}

	public void ClearBike()
	{
		Destroy(bikeBuilder.transform.GetChild(0).gameObject);
	}

	private void SetBike (string bikeId, bool noRider)
	{
		// The "menu" triggers are set in the callback, once the bike is built, and the rider's
		// trigger is skipped when noRider is true.
		bikeBuilder.Change (bikeId, delegate {
			if(!noRider) {
				bikeBuilder.AnimatorRider.SetTrigger("menu");
			}

			bikeBuilder.AnimatorBike.SetTrigger("menu");
		}, noRider);
	}
}
