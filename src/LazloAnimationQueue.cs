/*
 * Queue entry naming one character animation; the queue continues when that animation reports
 * completion.
 */
using UnityEngine;

public class LazloAnimationQueue : AnimationQueue {
	public string anim;
	public LazloAnimationQueue(string _anim) {
		anim = _anim;
	}
}
