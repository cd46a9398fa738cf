using System;

// An event a sequence fires when its time crosses frameIndex; see FateAnimator.Update.
[Serializable]
public struct FateTriggerData
{
	public string name;
	public int frameIndex;
}
