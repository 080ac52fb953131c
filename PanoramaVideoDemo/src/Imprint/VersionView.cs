/*
 * Writes the app version from DataContainer into whichever of a TextMesh or UI Text is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using PanoramaVideoDemo;

namespace PanoramaVideoDemo.Imprint
{
	public class VersionView : MonoBehaviour
	{
		[SerializeField] private TextMesh textMesh;
		[SerializeField] private Text textUI;

		// Use this for initialization
		void Start() {
			if(textMesh != null) {
				// Each label is deactivated before its text is set, so the version is filled in
				// but stays hidden until something else activates it.
				textMesh.gameObject.SetActive(false);
				textMesh.text = DataContainer.instance.appDeviceInfo.appVersion;
			}
			if(textUI != null) {
				textUI.gameObject.SetActive(false);
				textUI.text = DataContainer.instance.appDeviceInfo.appVersion;
			}
		}
	}
}
