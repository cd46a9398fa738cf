/*
 * Data for one theme menu entry: its color, lock flag and equip flag.
 */
using UnityEngine;

public class ThemeMenuItem : MonoBehaviour
{
    public Color Color;
    public bool Locked;
    public bool Equipped;
}
