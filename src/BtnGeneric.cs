/*
 * Button handlers that log a tag and then call FacebookManager.Share or
 * StartManager.RestartApplication.
 */
using UnityEngine;

public class BtnGeneric : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}

    public void BtnShare() {
        Debug.Log("[BTN GENERIC] Share");
        FacebookManager.Share();
    }

    public void BtnTestReset() {
        Debug.Log("[BTN GENERIC] TestReset");
        StartManager.RestartApplication();
    }

}
