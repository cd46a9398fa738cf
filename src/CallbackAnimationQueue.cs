/*
 * Queue entry that runs its stored action, then lets the queue continue at once.
 */
using System;

public class CallbackAnimationQueue : AnimationQueue {
	public Action callback;
	public CallbackAnimationQueue(Action _callback) {
		callback = _callback;
	}
}
