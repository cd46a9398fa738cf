/*
 * Fades in every direct child of this object over 0.5s when it starts. Each child with a
 * tk2dSprite or a Text has its alpha set to zero and tweened back to the value it had; a child
 * with both has both faded.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MissionUIBG : MonoBehaviour
{
	private void Start ()
	{
		FadeInBackground ();
	}
	
	private void FadeInBackground()
	{
		float dur = .5f;
		
		foreach (Transform child in this.transform) {
			
			tk2dSprite sprite = child.GetComponent<tk2dSprite>(); 
			Text txt = child.GetComponent<Text>(); 
			
			if(sprite != null)
			{
				// The starting alpha becomes the tween target, so partly transparent children
				// return to their designed opacity, not to full.
				float alpha = sprite.color.a;
				
				sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
				
				DOTween.ToAlpha(()=>sprite.color, x=> sprite.color = x, alpha, dur).SetEase(Ease.OutCubic);
			}
			
			if(txt != null)
			{
				float alpha = txt.color.a;
				
				txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 0);
				
				DOTween.ToAlpha(()=>txt.color, x=> txt.color = x, alpha, dur).SetEase(Ease.OutCubic);
			}
		}
	}
}
