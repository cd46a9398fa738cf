/*
 * Plays a character's tutorial sequences from a list of queue entries, run one at a time:
 * full-body animations, a pointing arm timed to a voice line, and timed idle holds. NextQueue
 * removes the head entry and dispatches on its runtime type. Waiting kinds hook NextQueue onto a
 * finish event that their completion handler fires once and then clears, while screen start/stop
 * and callback entries recurse straight away. Each waiting kind fades in a vignette and turns off
 * tk2d input, and its completion fades the vignette out and turns input back on. While the object
 * is active, child sprites track named layers of the FateAnimator each frame, and the antenna glow
 * follows voice loudness.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;

public class LazloController : MonoBehaviour {

	/// <summary>
	/// Set by the first instance to wake; later instances leave it unchanged.
	/// </summary>
	public static LazloController instance;

	public LazloArmFollow LazloArmContainer;
	public Transform LazloArm;
	public tk2dCameraAnchor anchor;
	/// <summary>
	/// Set in PlayHandAnimation; the exit point is the entry point plus movement, so the arm leaves
	/// back toward where it came in, shifted by its travel.
	/// </summary>
	Vector3 handStartOffset;
	Vector3 handEndOffset;

	public tk2dSlicedSprite Vignette;
	Tween vignetteTween;

	/// <summary>
	/// Finish events are one-shot: each completion handler clears its event before invoking it, so
	/// every subscriber, outside ones included, runs once.
	/// </summary>
	public event Action OnFinishHandAnimation;
	public event Action<string> OnAnimationTrigger;

	private FateAnimator fateAnim;
	private bool isAnimating;
	private bool isHandAnimating;
	private bool isGIFAnimating;
	[HideInInspector] public string lastGoodAnim;
	[HideInInspector] public string lastParAnim;
	[HideInInspector] public string lastPoorAnim;

	private float currentUpdateTime = 0f;
	/// <summary>
	/// Loudness is recomputed about every 0.1 s from 1024 output samples, a power of two as
	/// AudioSource.GetOutputData requires.
	/// </summary>
	private float updateStep = 0.1f;
	private int sampleDataLength = 1024;
	private float clipLoudness = 0f;
    private float[] clipSampleData;

	private Transform screenFollow;
	private Transform jetFollow;
	private Transform antennaFollow;
	private Transform shadowFollow;

	public event Action OnFinishAnimation;
	public event Action OnFinishGIFAnimation;

	void Awake()
	{
		// The character starts hidden; the play methods activate it, the completion handlers hide
		// it, and Update runs only while it is active.
		gameObject.SetActive(false);
		if(instance == null)
		{
			instance = this;
		}
		clipSampleData = new float[sampleDataLength];
		fateAnim = GetComponent<FateAnimator>();
		fateAnim.AnimationCompleted += AnimationComplete;
		fateAnim.AnimationEventTriggered += AnimationTrigger;

		// These four children must exist; UpdateFollowers positions them, and they stay hidden
		// until a matching layer is found.
		screenFollow = transform.Find("image");
		jetFollow = transform.Find("jetloop");
		antennaFollow = transform.Find("antenna-glow");
		shadowFollow = transform.Find("shadow");

		screenFollow.GetComponent<Renderer>().enabled = false;
		screenFollow.gameObject.SetActive(false);
		jetFollow.gameObject.SetActive(false);
		antennaFollow.gameObject.SetActive(false);
		shadowFollow.gameObject.SetActive(false);
	}

	public bool GetIsAnimating()
	{
		if(isAnimating) return true;
		if(isHandAnimating) return true;
		if(isGIFAnimating) return true;

		return false;
	}

	private List<AnimationQueue> animationQueue;
	public void PlayAnimationQueue(List<AnimationQueue> queue)
	{
		// The list is held by reference and consumed from the front, so the caller's list empties
		// as entries play.
		animationQueue = queue;
		NextQueue();
	}

	public void SkipAnimation()
	{
		CuriousSound.instance.StopVO();
		// With nothing left queued, the vignette is cleared at once; otherwise it is left for the
		// entry that follows.
		if(animationQueue == null || animationQueue.Count <= 0)
		{
			vignetteTween.Kill();
			Vignette.color = CuriousUtilities.SetAlpha(Vignette.color,0f);
		}
		EndGIF();
		// Only one running kind is ended, in this priority order; ending it fires its finish
		// event, so a queued sequence moves on to its next entry rather than stopping.
		if(isAnimating)
		{
			// AnimationComplete ignores its arguments, so placeholders suffice.
			AnimationComplete(null,default(FateSequenceData));
		}
		else if(isHandAnimating)
		{
			HideHand();
		}
		else if(isGIFAnimating)
		{
			GIFAnimationComplete();
		}
	}

	void NextQueue()
	{
		if(animationQueue.Count > 0)
		{
			// All casts are taken before RemoveAt, since index 0 then holds the next entry; an
			// entry matching none of these types is dropped without a call to NextQueue, so
			// processing stops there.
			LazloAnimationQueue lazlo = animationQueue[0] as LazloAnimationQueue;
			HandAnimationQueue hand = animationQueue[0] as HandAnimationQueue;
			GIFAnimationQueue gif = animationQueue[0] as GIFAnimationQueue;
			StartGIFQueue startGif = animationQueue[0] as StartGIFQueue;
			EndGIFQueue endGif = animationQueue[0] as EndGIFQueue;
			CallbackAnimationQueue callback = animationQueue[0] as CallbackAnimationQueue;
			animationQueue.RemoveAt(0);

			if(lazlo != null)
			{
				PlayAnimation(lazlo.anim);
				// Subscribing after starting is enough because completion arrives later; the
				// handler clears the event before calling it, so this hook fires once and the next
				// entry's hook survives.
				OnFinishAnimation += NextQueue;
			}
			if(hand != null)
			{
				PlayHandAnimation(
					hand.voName,
					hand.target,
					hand.offset,
					hand.movement,
					hand.moveTime,
					hand.moveDelay,
					hand.angle,
					hand.rightSide,
					hand.is3D
				);
				OnFinishHandAnimation += NextQueue;
			}
			if(gif != null)
			{
				PlayGIFAnimation(gif.duration);
				OnFinishGIFAnimation += NextQueue;
			}
			if(startGif != null)
			{
				// Instant entries recurse straight on, so a run of them nests as deep as the run
				// is long.
				StartGIF(startGif.anim);
				NextQueue();
			}
			if(endGif != null)
			{
				EndGIF();
				NextQueue();
			}
			if(callback != null)
			{
				if(callback.callback != null)
				{
					callback.callback.Invoke();
				}
				NextQueue();
			}
		}
	}

	public void PlayHandAnimation(string voName,Transform target,Vector3 offset,Vector3 movement,float moveTime, float moveDelay, float angle = 0f,bool rightSide = true,bool is3D = false)
	{
		isHandAnimating = true;
		LazloArmContainer.SetNewTarget(target,offset,is3D);
		PersistantUI.instance.inputBlockLoader = true;
		tk2dUIManager.Instance.InputEnabled = false;
		LazloArm.DOKill();
		if(!rightSide)
		{
			// The entry point is twice the anchor's local x along a vector rotated by -angle: with
			// anchor x 300 and angle 0 it is (-600,0,0).
			handStartOffset = Quaternion.Euler(0,0,-angle) * Vector3.left * anchor.transform.localPosition.x  * 2f;
			handEndOffset = handStartOffset + movement;
			LazloArm.localPosition = handStartOffset;
			LazloArm.localRotation = Quaternion.Euler(0,0,-angle);
			LazloArm.localScale = new Vector3(1,1,1);
		}
		else
		{
			// With anchor x 300, angle 0 gives (600,0,0) and angle 90 gives (0,600,0); scale x -1
			// mirrors the arm on this side.
			handStartOffset = Quaternion.Euler(0,0,angle) * Vector3.right * anchor.transform.localPosition.x * 2f;
			handEndOffset = handStartOffset + movement;
			LazloArm.localPosition = handStartOffset;
			LazloArm.localRotation = Quaternion.Euler(0,0,angle);
			LazloArm.localScale = new Vector3(-1,1,1);
		}
		LazloArmContainer.gameObject.SetActive(true);
		vignetteTween.Kill();
		vignetteTween = DOTween.ToAlpha(()=>Vignette.color,x=>Vignette.color = x,0.5f,0.5f).SetEase(Ease.OutExpo);
		// The arm slides to the origin in 0.5 s; the second tween's 0.5 + moveDelay delay starts
		// it after the first ends, moving to movement over moveTime.
		LazloArm.DOKill();
		LazloArm.DOLocalMove(Vector3.zero,0.5f).SetEase(Ease.OutExpo);
		LazloArm.DOLocalMove(movement,moveTime).SetDelay(0.5f + moveDelay).SetEase(Ease.InOutCubic);
		PlayVoiceOver(voName);
		// The arm leaves only when the voice line completes, so the audio, not moveTime, sets how
		// long the hand stays.
		CuriousSound.instance.OnVOComplete += HandAnimationComplete;
	}

	void HandAnimationComplete(string value)
	{
		// Unsubscribes first so a later voice line cannot trigger this again; the arm then tweens
		// out over 0.5 s, and HideHand runs on arrival.
		CuriousSound.instance.OnVOComplete -= HandAnimationComplete;
		LazloArm.DOKill();
		LazloArm.DOLocalMove(handEndOffset,0.5f).SetEase(Ease.InCubic).OnComplete(HideHand);
	}

	void HideHand()
	{
		LazloArmContainer.gameObject.SetActive(false);
		isHandAnimating = false;
		LazloArmContainer.SetNewTarget(null,Vector3.zero);
		tk2dUIManager.Instance.InputEnabled = true;
		vignetteTween.Kill();
		vignetteTween = DOTween.ToAlpha(()=>Vignette.color,x=>Vignette.color = x,0f,0.5f).SetEase(Ease.InCubic);
		// Copy, clear, then invoke: a NextQueue hooked here may subscribe the next entry, and that
		// subscription must not be wiped.
		Action finish = OnFinishHandAnimation;
		OnFinishHandAnimation = null;
		if(finish != null)
		{
			finish();
		}
	}

	void StartGIF(string anim)
	{
		tk2dSpriteAnimator s = screenFollow.GetComponent<tk2dSpriteAnimator>();
		// Only the renderer is toggled here; UpdateFollowers decides each frame whether the screen
		// object is active.
		screenFollow.GetComponent<Renderer>().enabled = true;
		s.PlayFromFrame(anim,0);
	}

	void EndGIF()
	{
		tk2dSpriteAnimator s = screenFollow.GetComponent<tk2dSpriteAnimator>();
		screenFollow.GetComponent<Renderer>().enabled = false;
		s.Stop();
	}

	void PlayGIFAnimation(float duration)
	{
		isGIFAnimating = true;
		PersistantUI.instance.inputBlockLoader = true;
		tk2dUIManager.Instance.InputEnabled = false;
		vignetteTween.Kill();
		vignetteTween = DOTween.ToAlpha(()=>Vignette.color,x=>Vignette.color = x,0.5f,0.5f).SetEase(Ease.OutExpo);
		gameObject.SetActive(true);
		fateAnim.Play("tutorial-idle",0f,FateLoopType.Loop);
		// Cancels earlier GIFDelay timers so that only this duration ends the hold; deactivating
		// the object in GIFAnimationComplete also stops a pending timer, so a skip cannot complete
		// twice.
		StopAllCoroutines();
		StartCoroutine(GIFDelay(duration));

	}

	IEnumerator GIFDelay(float delay)
	{
		// WaitForSeconds uses scaled time, so Time.timeScale stretches or shortens the hold.
		yield return new WaitForSeconds(delay);
		GIFAnimationComplete();
	}

	void GIFAnimationComplete()
	{
		isGIFAnimating = false;
		tk2dUIManager.Instance.InputEnabled = true;
		vignetteTween.Kill();
		vignetteTween = DOTween.ToAlpha(()=>Vignette.color,x=>Vignette.color = x,0f,0.5f).SetEase(Ease.InCubic);
		gameObject.SetActive(false);
		Action finish = OnFinishGIFAnimation;
		OnFinishGIFAnimation = null;
		if(finish != null)
		{
			finish();
		}
	}

	public void PlayAnimation(string anim)
	{
		isAnimating = true;
		vignetteTween.Kill();
		vignetteTween = DOTween.ToAlpha(()=>Vignette.color,x=>Vignette.color = x,0.5f,0.5f).SetEase(Ease.OutExpo);
		PersistantUI.instance.inputBlockLoader = true;
		tk2dUIManager.Instance.InputEnabled = false;
		gameObject.SetActive(true);
		// Completion comes through the AnimationCompleted event wired in Awake.
		fateAnim.Play(anim,0f);
	}

	void AnimationComplete(FateAnimator fateAnim,FateSequenceData data)
	{
		isAnimating = false;
		vignetteTween.Kill();
		vignetteTween = DOTween.ToAlpha(()=>Vignette.color,x=>Vignette.color = x,0f,0.5f).SetEase(Ease.InCubic);
		tk2dUIManager.Instance.InputEnabled = true;
		gameObject.SetActive(false);
		// The followers are hidden here because Update, which toggles them, stops once the object
		// is inactive.
		screenFollow.gameObject.SetActive(false);
		jetFollow.gameObject.SetActive(false);
		antennaFollow.gameObject.SetActive(false);
		shadowFollow.gameObject.SetActive(false);
		Action finish = OnFinishAnimation;
		OnFinishAnimation = null;
		if(finish != null)
		{
			finish();
		}
	}

	string ParseTriggerName(string value,string lookup,string breakPoint)
	{
		string parsed = string.Empty;
		// lookup must occur in value, which callers check first. The scan starts at idx + 1 so the
		// match itself isn't taken as the break. Example: in "a_sfx-boom_vo-hi" with "_sfx-", idx
		// is 1 and the next "_" is at 10, so Substring(1,9) is "_sfx-boom", leaving "boom"; with
		// no later break, the rest of value is used.
		int idx = value.IndexOf(lookup);
		for(int i = idx + 1;i < value.Length;i++)
		{
			if(value[i].ToString() == breakPoint)
			{
				parsed = value.Substring(idx,i - idx).Replace(lookup,string.Empty);
				break;
			}
		}
		if(string.IsNullOrEmpty(parsed))
		{
			parsed = value.Substring(idx,value.Length - idx).Replace(lookup,string.Empty);
		}
		return parsed;
	}

	void AnimationTrigger(FateAnimator fateAnim,FateSequenceData data,FateTriggerData trigger)
	{
		// A name such as "x_vo-hi_screen-tv_trigger-door" yields vo "hi", screen "tv" and trigger
		// "door"; each token is optional and parsed on its own.
		string value = trigger.name;
		string sfx = string.Empty;
		string vo = string.Empty;
		string screen = string.Empty;
		string trig = string.Empty;
		if(value.Contains("_sfx-"))
		{
			sfx = ParseTriggerName(value,"_sfx-","_");
		}
		if(value.Contains("_vo-"))
		{
			vo = ParseTriggerName(value,"_vo-","_");
		}
		if(value.Contains("_screen-"))
		{
			screen = ParseTriggerName(value,"_screen-","_");
		}
		// This is checked after "_screen-", so "_screenoff" wins when both appear; the marker is
		// matched below to hide the screen.
		if(value.Contains("_screenoff"))
		{
			screen = "_screenoff";
		}
		if(value.Contains("_trigger-"))
		{
			trig = ParseTriggerName(value,"_trigger-","_");
		}
		Debug.Log("Animation SFX Trigger: " + sfx);
		Debug.Log("Animation VO Trigger: " + vo);
		Debug.Log("Animation Screen Trigger: " + screen);
		Debug.Log("Animation Trigger: " + trig);

		if(!string.IsNullOrEmpty(vo))
		{
			PlayVoiceOver(vo);
		}
		if(!string.IsNullOrEmpty(screen))
		{
			tk2dSpriteAnimator s = screenFollow.GetComponent<tk2dSpriteAnimator>();
			if(screen != "_screenoff")
			{
				screenFollow.GetComponent<Renderer>().enabled = true;
				s.PlayFromFrame(screen,0);
			}
			else
			{
				screenFollow.GetComponent<Renderer>().enabled = false;
				s.Stop();
			}
		}
		if(!string.IsNullOrEmpty(trig))
		{
			if(OnAnimationTrigger != null) OnAnimationTrigger(trig);
		}
	}

	void PlayVoiceOver(string value)
	{
		List<string> oos = new List<string>()
		{
			"0-intro",
			"shop-1",
			"shop-2",
			"shop-3",
		};
		// Lines in this list play under CuriousSoundVO.All; any other line plays under the enum
		// member named exactly like the current load scene, and nothing plays when no member has
		// that name.
		if(oos.Contains(value))
		{
			CuriousSound.instance.PlayVO(value,CuriousSoundVO.All);
		}
		else
		{
			if(Enum.IsDefined(typeof(CuriousSoundVO),PersistantUI.instance.currLoadScene))
			{
				CuriousSoundVO vo = (CuriousSoundVO)Enum.Parse(typeof(CuriousSoundVO),PersistantUI.instance.currLoadScene);
				CuriousSound.instance.PlayVO(value,vo);
			}
		}
	}

	void Update()
	{
		UpdateFollowers();
		UpdateSampling();
		UpdateAntenna();
	}

	void UpdateSampling()
	{
		AudioSource audio = CuriousSound.instance.GetVOSource();
		// With no voice source, the last loudness is kept, so the antenna keeps easing toward its
		// previous target.
		if(audio == null)
		{
			return;
		}
        currentUpdateTime += Time.deltaTime;
        if (currentUpdateTime >= updateStep)
        {
            // The timer resets to zero rather than subtracting the step, so any overshoot is
            // dropped.
            currentUpdateTime = 0f;
			audio.GetOutputData(clipSampleData,0);
			clipLoudness = 0f;
			foreach(float sample in clipSampleData)
			{
				clipLoudness += Mathf.Abs(sample);
			}
			// Mean absolute sample: 1024 samples all at ±0.05 give 0.05.
			clipLoudness /= sampleDataLength;
        }
	}

	void UpdateFollowers()
	{
		// The jet follows the under layer when there is one, otherwise the over layer.
		FateSprite jetBottom = fateAnim.GetActiveLayerSpriteContaining("jet base under");
		FateSprite jetTop = fateAnim.GetActiveLayerSpriteContaining("jet base over");
		if(jetBottom != null)
		{
			jetFollow.localPosition = jetBottom.transform.localPosition;
			// The ±0.01 z offsets against the layer set the jet's draw order relative to that
			// layer.
			CuriousUtilities.SetLocalPosZ(jetFollow,jetBottom.transform.localPosition.z + 0.01f);
			jetFollow.localRotation = Quaternion.Euler(0f,0f,jetBottom.GetRotation());
			jetFollow.localScale = jetBottom.GetScale();
		}
		else if(jetTop != null)
		{
			// Shifts 10 units along the layer's rotated down axis, scaled by its y scale: at
			// rotation 0 and y scale 1, the jet sits 10 units lower.
			jetFollow.localPosition = jetTop.transform.localPosition + (Quaternion.Euler(0f,0f,jetTop.GetRotation()) * (Vector3.up * -10f * jetTop.GetScale().y));
			CuriousUtilities.SetLocalPosZ(jetFollow,jetTop.transform.localPosition.z - 0.01f);
			jetFollow.localRotation = Quaternion.Euler(0f,0f,jetTop.GetRotation());
			jetFollow.localScale = jetTop.GetScale();
		}

		FateSprite screen = fateAnim.GetActiveLayerSpriteContaining("screen");
		if(screen != null)
		{
			// The shadow offset is fixed and unrotated (50 up, 10 right), at z 0.5 and 1.5 times
			// the screen's scale.
			shadowFollow.localPosition = screen.transform.localPosition + (Vector3.up * 50f) + (Vector3.right * 10f);
			CuriousUtilities.SetLocalPosZ(shadowFollow,0.5f);
			shadowFollow.localRotation = Quaternion.Euler(0f,0f,screen.GetRotation());
			shadowFollow.localScale = screen.GetScale() * 1.5f;
		}

		FateSprite antenna = fateAnim.GetActiveLayerSpriteContaining("antennea ball");
		if(antenna != null)
		{
			antennaFollow.localPosition = antenna.transform.localPosition;
			CuriousUtilities.SetLocalPosZ(antennaFollow,-0.01f);
			antennaFollow.localRotation = Quaternion.Euler(0f,0f,antenna.GetRotation());
			antennaFollow.localScale = antenna.GetScale() * 0.8f;
		}

		if(screen != null)
		{
			// The 27.3 up offset follows the screen's rotation and y scale, while the 13.5 right
			// offset is scaled by x only and not rotated.
			screenFollow.localPosition = screen.transform.localPosition + ((Quaternion.Euler(0f,0f,screen.GetRotation()) * Vector3.up * 27.3f * screen.GetScale().y) + (Vector3.right * 13.5f * screen.GetScale().x));
			CuriousUtilities.SetLocalPosZ(screenFollow,-0.009f);
			screenFollow.localRotation = Quaternion.Euler(0f,0f,screen.GetRotation());
			screenFollow.localScale = screen.GetScale();
		}
		// Each follower shows only on frames where its layer is found; the shadow depends on the
		// screen layer.
		screenFollow.gameObject.SetActive(screen != null);
		jetFollow.gameObject.SetActive(jetBottom != null || jetTop != null);
		antennaFollow.gameObject.SetActive(antenna != null);
		shadowFollow.gameObject.SetActive(screen != null);
	}

	void UpdateAntenna()
	{
		tk2dSprite s = antennaFollow.GetComponent<tk2dSprite>();
		if(clipLoudness > 0.01f)
		{
			// Loudness above 0.01 maps to alpha times 10, capped at 1: 0.05 gives 0.5, 0.2 gives
			// 1. The colour eases toward it by deltaTime × 10 each frame, about a sixth of the gap
			// at 60 fps.
			float lerp = clipLoudness * 10f;
			if(lerp > 1f) lerp = 1f;
			s.color = Color.Lerp(s.color,new Color(1f,1f,1f,lerp),Time.deltaTime * 10f);
		}
		else
		{
			s.color = Color.Lerp(s.color,new Color(1f,1f,1f,0f),Time.deltaTime * 10f);
		}
	}
}
