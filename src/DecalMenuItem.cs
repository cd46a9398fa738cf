/*
 * Data for one decal menu entry: name, ownership state and cost.
 */
using UnityEngine;

public class DecalMenuItem : MonoBehaviour
{
    public string Decal;
    public bool Locked;
    public bool Purchased;
    public bool Equipped;
    public int Cost;
}
