/*
 * Data for one form menu entry: name, ownership state and cost.
 */
using UnityEngine;

public class FormMenuItem : MonoBehaviour
{
    public string Form;
    public bool Locked;
    public bool Purchased;
    public bool Equipped;
    public int Cost;
}
