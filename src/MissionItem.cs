/*
 * Holds a mission row's server id and its reveal-animation busy flag.
 */
using UnityEngine;

public class MissionItem : MonoBehaviour {

	public int uniqueID;

	public bool isAnimating = false;

}
