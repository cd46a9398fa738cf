using UnityEngine;
using UnityEngine.UI;

public class BuildNumberText : MonoBehaviour {
	
	void Start (){
		string versionString = "v1.0.3";
		string buildString = "b" + 35;
		string clientString = "cv" + SaveManager.ClientVersion;
		GetComponent<Text>().text = versionString + " " + buildString + " " + clientString;
	}

}
