/*
 * Data for one supply menu entry, with its cost, product ID, value and billing product.
 */
using UnityEngine;

using VoxelBusters.NativePlugins;

public class SupplyMenuItem : MonoBehaviour
{
    public string Supply;
    public int Cost;
    
    public string ProductID;
    public int Value;
    public BillingProduct Product;
}
