/*
 * Data for one mechanic menu entry: its number, lock flag and cost.
 */
using UnityEngine;

public class MakeMenuItem : MonoBehaviour
{
    public int Mechanic;
    public bool Locked;
    public int Cost;
}
