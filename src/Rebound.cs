/*
 * Sets up a diagonal deflector. Setup rotates it to one of four quarter turns and records which
 * incoming direction is sent out in which direction.
 */
using UnityEngine;
using System.Collections.Generic;

public class Rebound : MonoBehaviour
{
    public Dictionary<string, string> Directions;

    public void Setup(int options)
    {
        // An x rotation of -90 lays the object flat, and the y rotation is options * 90. For
        // example, option 2 gives 180.
        transform.localRotation = Quaternion.Euler(-90, FindRotation(options), 0);

        // Each option maps exactly two directions; for option 0, "Down" becomes "Right". Any other
        // option leaves the dictionary empty and the rotation at 0.
        Directions = new Dictionary<string, string>();

        switch (options)
        {
            case 0:
                Directions.Add("Down", "Right");
                Directions.Add("Left", "Up");
                break;

            case 1:
                Directions.Add("Up", "Right");
                Directions.Add("Left", "Down");
                break;

            case 2:
                Directions.Add("Right", "Down");
                Directions.Add("Up", "Left");
                break;

            case 3:
                Directions.Add("Right", "Up");
                Directions.Add("Down", "Left");
                break;

        }
    }

    private float FindRotation(int value)
    {
        float rotation = 0;

        switch (value)
        {
            case 0: rotation = 0; break;
            case 1: rotation = 90; break;
            case 2: rotation = 180; break;
            case 3: rotation = 270; break;
        }

        return rotation;

    }
}
