using UnityEngine;

// Yield instruction that waits while a FateAnimator is playing (or until it is destroyed).
public class WaitForFateAnimationComplete : CustomYieldInstruction
{
	private FateAnimator animator;

	public WaitForFateAnimationComplete(FateAnimator fateAnimator)
	{
		animator = fateAnimator;
	}

	public override bool keepWaiting
	{
		get
		{
			return animator != null && animator.IsPlaying();
		}
	}
}
