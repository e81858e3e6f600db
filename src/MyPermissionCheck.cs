/*
 * Checks and requests Android read access to external storage, treating every other platform as
 * already permitted.
 */
using UnityEngine;
using SA.Android.Template;
using SA.Android;
using SA.Android.App.View;
 


public class MyPermissionCheck : MonoBehaviour {

	public GameObject Permission;
	public GameObject PermissionDenied;

	const string STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
	public void OnBrowseGalleryButtonPress() {
		if (!CheckPermissions()) {
			Debug.LogWarning("Missing permission to browse device gallery, please grant the permission first");

			return;
		}
		Debug.Log("Browsing Gallery...");
	}

	public bool CheckPermissions() {
		if (Application.platform != RuntimePlatform.Android) {
			return true;
		}

		return AndroidPermissionsManager.IsPermissionGranted(STORAGE_PERMISSION);
	}

	/// <summary>
	/// The permission panel is hidden before the request and again in both callbacks, so it closes
	/// whether the user grants or denies.
	/// </summary>
	public void OnGrantButtonPress() {
		
			Permission.SetActive(false);
		AndroidPermissionsManager.RequestPermission(new string[] { STORAGE_PERMISSION }, new AndroidPermissionCallback( (grantedPermission) => {
				Permission.SetActive(false);
		}
			, (deniedPermission) => {
					Permission.SetActive(false);
		}));
	}
}
