/*
 * Common base type for the entries that LazloController's queue plays in order.
 */
using UnityEngine;

public class AnimationQueue {
	public AnimationQueue() {}
}
