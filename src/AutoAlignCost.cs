/*
 * Each frame, grows this renderer's bounds over every child renderer, inactive ones included, and
 * adds the text lengths of active child Text components, skipping IgnoreObjects entries. It then
 * shifts local X left by half their sum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AutoAlignCost : MonoBehaviour {

	public List<GameObject> IgnoreObjects;

	void Update () {
		Bounds b = GetComponent<Renderer>().bounds;
		Renderer[] rs = transform.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in rs) {
			if (IgnoreObjects.Contains(r.gameObject)) {
				continue;
			}
			b.Encapsulate(r.bounds);
		}

		float textLength = 0f;
		Text[] texts = GetComponentsInChildren<Text>();
		foreach (Text t in texts) {
			if (IgnoreObjects.Contains(t.gameObject)) {
				continue;
			}
			textLength += CuriousUtilities.CalculateLengthOfMessage(t, t.text);
		}

		// For example, an extents.x of 40 and a textLength of 60 give a local X of -(40 + 60) *
		// 0.5 = -50.
		CuriousUtilities.SetLocalPosX(transform, -(b.extents.x + textLength) * 0.5f);
	}
		
}
