/*
 * Lines up direct children along local x, with child i at startX + i × spacingX, for example 0, 2,
 * 4.
 */
using UnityEngine;

public class Spacer : MonoBehaviour
{
	public float spacingX;
	public float startX;
	
	public void RefreshSpacing()
	{
		var i = 0;
		
		foreach (var obj in transform)
		{
			var trans = (obj as Transform);
			
			trans.SetLocalPosX (startX + (i * spacingX));
			
			++i;
		}
	}
	
}
