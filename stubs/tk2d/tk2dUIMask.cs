// Stand-in for 2D Toolkit's tk2dUIMask (not the library): holds the mask size; Build has nothing to draw.
using UnityEngine;

public class tk2dUIMask : MonoBehaviour
{
	public Vector2 size = new Vector2(1, 1);

	public void Build()
	{
	}
}
