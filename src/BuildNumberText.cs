/*
 * On start, writes SaveManager's version, build number and client version into the attached Text,
 * prefixed "v", "b" and "cv" and separated by spaces.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildNumberText : MonoBehaviour {
	
	void Start (){
		string versionString = "v" + SaveManager.Version;
		string buildString = "b" + SaveManager.BuildNumber;
		string clientString = "cv" + SaveManager.ClientVersion;
		GetComponent<Text>().text = versionString + " " + buildString + " " + clientString;
	}

}
