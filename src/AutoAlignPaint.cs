/*
 * Each frame, measures all child renderers and active child texts with no ignore list. It then
 * sets local X to minus the full bounds width, minus the text length, minus a 15-unit gap.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoAlignPaint : MonoBehaviour {

	void Update () {
		Bounds b = GetComponent<Renderer>().bounds;
		Renderer[] rs = transform.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in rs) {
			b.Encapsulate(r.bounds);
		}

		float textLength = 0f;
		Text[] texts = GetComponentsInChildren<Text>();
		foreach (Text t in texts) {
			textLength += CuriousUtilities.CalculateLengthOfMessage(t, t.text);
		}

		CuriousUtilities.SetLocalPosX(transform, -b.size.x - textLength - 15f);
	}
		
}
