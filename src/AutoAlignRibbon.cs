/*
 * Each frame places this object at local x -190, or -150 when hidden.
 */
using UnityEngine;

public class AutoAlignRibbon : MonoBehaviour {

	void Update()
    {
        float x = -190f;
        if(!GetComponent<Renderer>().enabled)
        {
            x = -150; 
        }
        CuriousUtilities.SetLocalPosX(transform,x);
    }
}
