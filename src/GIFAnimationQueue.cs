/// <summary>
/// Queue entry that holds the looping idle animation on screen for duration seconds before the
/// queue continues.
/// </summary>
public class GIFAnimationQueue : AnimationQueue {
	public float duration;
	public GIFAnimationQueue(float _duration) {
		duration = _duration;
	}
}
