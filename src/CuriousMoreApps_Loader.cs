/*
 * Spins the object about its Z axis at speed degrees per second; left reverses direction.
 */
using UnityEngine;

public class CuriousMoreApps_Loader : MonoBehaviour {
	public bool left;
	public float speed = 500;
	void Update () {
		if (left == false)
			transform.Rotate(0, 0, -speed * Time.deltaTime);
		else
			transform.Rotate(0, 0, speed * Time.deltaTime);
	}
}
