/*
 * Each frame moves this object to local x 125 plus its renderers' combined bounds width plus its
 * child texts' measured lengths.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoAlignTrophy : MonoBehaviour {


	void Update () {

        Bounds bounds = GetComponent<Renderer>().bounds;
        
        // Inactive children count here, unlike in the Text search below.
        foreach (Renderer childRend in transform.GetComponentsInChildren<Renderer>(true))
        {
            bounds.Encapsulate(childRend.bounds);
        }
        float extra = 0f;
        Text[] texts = GetComponentsInChildren<Text>();
        foreach(Text txt in texts)
        {
            extra += CuriousUtilities.CalculateLengthOfMessage(txt, txt.text);
        }
        CuriousUtilities.SetLocalPosX(transform, 125 + bounds.size.x + extra);
    }
}
