/*
 * Plain holder that pairs a game object with a direction string.
 */
using UnityEngine;

public class MobiusData
{
    public GameObject originalObj;
    public string originalDirection;
}
