using UnityEngine;

// This class is just here to show loading animation
public class LoadingMock : MonoBehaviour {

    public static LoadingMock Instance;
    public GameObject graphic;

    private void Awake( ) {
        Instance = this;
    }

    public static void Set( bool active ) {
        // Unity's bool check also skips destroyed instances, not only null.
        if ( Instance ) {
            Instance.graphic.SetActive( active );
        }
    }
}
