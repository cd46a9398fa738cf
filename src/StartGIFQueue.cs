/// <summary>
/// Queue entry that plays the named screen sprite animation from its first frame, then lets the
/// queue continue at once.
/// </summary>
public class StartGIFQueue : AnimationQueue {
	public string anim;
	public StartGIFQueue(string _anim) {
		anim = _anim;
	}
}
