/*
 * Spins the child named Icon around z at 100 degrees per second.
 */
using UnityEngine;

public class Teleport : MonoBehaviour
{
	Transform icon;

	void Start () {
        icon = transform.Find("Icon");
    }
	
	void Update () {
        icon.Rotate(0, 0, -100f * Time.deltaTime);
    }
}
