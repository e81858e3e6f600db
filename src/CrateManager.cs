/*
 * Spawns the Crate01 prefab from the crate bundle under CratePosition at start, and plays the
 * opening animation on the most recently spawned crate.
 */
using UnityEngine;

public class CrateManager : MonoBehaviour
{
    public BikeBuilder bikeBuilder;
    public Transform CratePosition;

    private GameObject crate;

    // Use this for initialization
    private void Start()
    {
        InstantiateCrate("Crate01");
    }

    public void InstantiateCrate(string IDCrate)
    {
        crate = Instantiate(AssetBundles.AssetBundleManager.GetAsset<GameObject>(AssetBundles.AssetBundleManager.BundleCrates, IDCrate));
        crate.transform.parent = CratePosition;
    }

    public void onCrateOpen()
    {
        crate.GetComponent<Animator>().Play("Armature|Aperture");
    }
}
