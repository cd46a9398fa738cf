/// <summary>
/// Queue entry that hides and stops the screen sprite animation, then lets the queue continue at
/// once.
/// </summary>
public class EndGIFQueue : AnimationQueue {
	public EndGIFQueue() {}
}
