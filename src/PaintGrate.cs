/*
 * Stores an integer paint colour index for this object.
 */
using UnityEngine;

public class PaintGrate : MonoBehaviour
{
    public int paintColor;
}
