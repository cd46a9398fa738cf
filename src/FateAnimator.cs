using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

//====================================================================================================
/// <summary>
/// Main Component. Contains reference to animation data, and draws and plays the animation.
/// </summary>
//====================================================================================================
public class FateAnimator : MonoBehaviour
{
	#region EDITOR FIELDS
	//====================================================================================================
	/// <summary>
	/// A JSON File containing all animation data for the component. This is part of the asset bundle generated when you export using the Fate Animator panel.
	/// </summary>
	//====================================================================================================
	public TextAsset jsonText;
	//====================================================================================================
	/// <summary>
	/// The sprite collection containing all sprites used by the animation. This is part of the asset bundle generated when you export using the Fate Animator panel.
	/// </summary>
	//====================================================================================================
	public tk2dSpriteCollectionData spriteCollectionData;
	//====================================================================================================
	/// <summary>
	/// The sequence to play when "SetSequenceToDefault" is called. Index refers to alpha-numeric ordering. The first Sequence is 0.
	/// </summary>
	//====================================================================================================
	[HideInInspector]
	public int defaultSequenceIndex = 0;
	//====================================================================================================
	/// <summary>
	/// The looping type to use when the default sequence is played.
	/// </summary>
	//====================================================================================================
	[HideInInspector]
	public FateLoopType defaultLoopType = FateLoopType.Once;
	//====================================================================================================
	/// <summary>
	/// Play the animation automatically.
	/// </summary>
	//====================================================================================================
	[HideInInspector]
	public bool playAutomatically = false;

	#endregion EDITOR FIELDS
	//====================================================================================================
	/// <summary>
	/// Jump frame-by-frame/Tween the animation.
	/// </summary>
	//====================================================================================================
	[HideInInspector]
	public bool emulateFrameByFrame = false;
	private SimpleJSON.JSONNode jsonData;
	#region SERIALIZED FIELDS
	/// <summary>
	/// These parallel key/value lists are the serialized form of the dictionaries; RestoreData
	/// rebuilds the dictionaries from them.
	/// </summary>
	[HideInInspector]
	public List<int> libraryItemsByIDKeys;
	[HideInInspector]
	public List<FateLibraryItemData> libraryItemsByIDValues;
	Dictionary<int, FateLibraryItemData> libraryItemsByID;
	[HideInInspector]
	public List<string> sequencesByNameKeys;
	[HideInInspector]
	public List<FateSequenceData> sequencesByNameValues;
	public Dictionary<string, FateSequenceData> sequencesByName;
	[SerializeField]
	[HideInInspector]
	List<GameObject> layers;
	/// <summary>
	/// Names of layers excluded from the animation tint; see GetLayerShouldTint.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	List<string> tintLayers;
	/// <summary>
	/// Not serialized, so visibility and placeholder overrides start empty on load.
	/// </summary>
	List<string> invisibleLayers;
	List<string> placeholderLayers;
	#endregion SERIALIZED FIELDS
	#region UPDATE FIELDS
	public bool ignoreGlobalTimeScale = false;
	/// <summary>
	/// Defines the speed of the animation.
	/// </summary>
	[HideInInspector]
	public float timeScale = 1.0f;
	//====================================================================================================
	/// <summary>
	/// Defines the conversion between pixels and unity world units.
	/// </summary>
	//====================================================================================================
	public float pixelsPerMeter = 1.0f;
	//====================================================================================================
	/// <summary>
	/// Defines the visibility of the entire Sequence.
	/// </summary>
	//====================================================================================================
	public bool visible = true;
	[HideInInspector]
	public float alpha = 1.0f;
	//====================================================================================================
	/// <summary>
	/// Defines the precision between layers. Flash will sort layers properly, in the order you have set them.
	/// However, 3D Unity environments rely on transform depth to do that. The higher this value, the closer
	/// each layer is to the next. Making it too high will cause unexpected z-fighting. Stick between 0.0 and 1.0.
	/// </summary>
	//====================================================================================================
	public float layerOffset = 0.01f;
	//====================================================================================================
	/// <summary>
	/// Whether the animation's tintColor and tintPercent are applied.
	/// </summary>
	//====================================================================================================
	[HideInInspector]
	public bool tint;
	//====================================================================================================
	/// <summary>
	/// Applies a tint over the animation. Set this in Inspector and at Runtime.
	/// </summary>
	//====================================================================================================
	public Color tintColor
	{
		set
		{
			_tintColor = value;
			Draw();
		}
		get
		{
			return _tintColor;
		}
	}
	[SerializeField]
	[HideInInspector]
	Color _tintColor = Color.white;
	//====================================================================================================
	/// <summary>
	/// Defines the strength of the tint. 1.0 is fully colored by tintColor, 0.0 is not colored at all.
	/// </summary>
	//====================================================================================================
	public float tintPercent
	{
		set
		{
			_tintPercent = value;
			Draw();
		}
		get
		{
			return _tintPercent;
		}
	}
	[SerializeField]
	[HideInInspector]
	float _tintPercent = 1.0f;
	[HideInInspector]
	public FateSequenceData currentSequence;
	[HideInInspector]
	public FateLoopType currentLoopType;
	int currentLoopCount;
	int currentLoopIndex;
	float _currentSequenceTime;
	//====================================================================================================
	/// <summary>
	/// The current time of the currently playing animation.
	/// </summary>
	//====================================================================================================
	public float currentSequenceTime
	{
		set
		{
			if(this.currentLoopType == FateLoopType.Loop)
			{
				// Looping wraps the time, e.g. duration 2 and value 5 give 1. Other loop types
				// clamp it to 0..duration.
				this._currentSequenceTime = value % this.currentSequence.duration;
			}
			else
			{
				this._currentSequenceTime = Mathf.Clamp(value, 0.0f, this.currentSequence.duration);
			}

			Draw();
		}
		get
		{
			return _currentSequenceTime;
		}
	}
	bool _isPaused = true;
	bool _isReverse;
	//====================================================================================================
	/// <summary>
	/// Calls every time an animation completes.
	/// </summary>
	//====================================================================================================
	public Action<FateAnimator, FateSequenceData> AnimationCompleted;
	//====================================================================================================
	/// <summary>
	/// Calls when a Sequence triggers an event.
	/// </summary>
	//====================================================================================================
	public Action<FateAnimator, FateSequenceData, FateTriggerData> AnimationEventTriggered;
	#endregion UPDATE FIELDS
	FateLayerData updateLayer;
	FateFrameData updateFrameA;
	FateFrameData updateFrameB;
	float updateX;
	float updateY;
	float updateScaleX;
	float updateScaleY;
	float updateSkewX;
	float updateSkewY;
	bool updateVisible;
	float updateAlpha;
	Color updateTintColor;
	float updateTintPercent;
	bool _shouldDefault = true;
	//====================================================================================================
	/// <summary>
	/// Clears all data associated with the animation, including erasing all sprites from the component
	/// </summary>
	//====================================================================================================
	public void Clear()
	{
		if(this.layers != null)
		{
			while(this.layers.Count > 0)
			{
				// DestroyImmediate, unlike Destroy, also works outside play mode.
				DestroyImmediate(this.layers[0]);
				this.layers.RemoveAt(0);
			}
		}

		this._currentSequenceTime = 0.0f;
		this.defaultSequenceIndex = 0;
		this.defaultLoopType = FateLoopType.Once;
		this.playAutomatically = false;
		this.currentSequence = new FateSequenceData();
		this.libraryItemsByIDKeys = null;
		this.libraryItemsByIDValues = null;
		this.libraryItemsByID = null;
		this.sequencesByName = null;
		this.sequencesByNameKeys = null;
		this.sequencesByNameValues = null;
		this.layers = null;
		this.tintLayers = null;
		this.invisibleLayers = null;
		this.placeholderLayers = null;
		this._isPaused = true;
	}
	//====================================================================================================
	/// <summary>
	/// Rebuilds the animation. Use this if you need to change the jsonText or spriteCollectionData sources.
	/// </summary>
	//====================================================================================================
	public void Rebuild()
	{
		this.Rebuild(this.layerOffset);
	}
	//====================================================================================================
	/// <summary>
	/// Rebuilds the animation with a new layerOffset. Use this if you need to change the jsonText or spriteCollectionData sources.
	/// </summary>
	//====================================================================================================
	public void Rebuild(float offset)
	{
		// Clear drops all layers and lookups. The offset is set before SetupSequences because
		// layer z positions are computed there.
		this.Clear();
		this.layerOffset = offset;
		// ParseJSON must run first, because it fills the dictionaries that SetupSequences
		// iterates.
		this.ParseJSON();
		this.SetupSequences();
		this.Draw();
	}

	void Awake()
	{
		this.RestoreData();
		this.Draw();
	}
	void Start()
	{
		// _shouldDefault turns false once any SetSequence call has run, so a sequence set before
		// Start is not replaced by the default.
		if(this._shouldDefault && this._isPaused)
		{
			this.SetSequenceToDefault();

			if(playAutomatically)
				Play();
		}
	}
	//====================================================================================================
	/// <summary>
	/// Poll
	/// </summary>
	//====================================================================================================
	public void Update()
	{	
		//update the real time of the animation.
		float prevTime = this._currentSequenceTime;

		if(!this._isPaused)
		{
			// Time.unscaledDeltaTime keeps the animation running while Time.timeScale is 0.
			float delta = this.ignoreGlobalTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
			//if timescale is 0.5 then we want half deltatime, etc.
			if(this._isReverse)
				this._currentSequenceTime -= delta * this.timeScale;
			else
				this._currentSequenceTime += delta * this.timeScale;

			//handle any triggered events
			foreach(FateTriggerData trigger in this.currentSequence.triggers)
			{
				// frameIndex is an int but fps is a float, so this is a float division: frame 12
				// at 24 fps fires at 0.5 seconds.
				float triggerTime = trigger.frameIndex / this.currentSequence.fps;
				if(this._isReverse)
				{
					// An event fires when the time crosses its frame between the previous Update
					// and this one, in the direction of play. Both bounds are inclusive.
					if(prevTime >= triggerTime && this._currentSequenceTime <= triggerTime)
					{
						//triggered
						if(this.AnimationEventTriggered != null)
							this.AnimationEventTriggered(this, this.currentSequence, trigger);
					}
				}
				else
				{
					if(prevTime <= triggerTime && this._currentSequenceTime >= triggerTime)
					{
						//triggered
						if(this.AnimationEventTriggered != null)
							this.AnimationEventTriggered(this, this.currentSequence, trigger);
					}
				}
			}
		}

		bool shouldPause = false;

		//check if we've reached the end of the animation
		if(this._isReverse)
		{
			if(this._currentSequenceTime <= 0.0f)
			{
				switch(this.currentLoopType)
				{
				case FateLoopType.Once:
					shouldPause = true;
					this._currentSequenceTime = 0.0f;
					break;
				case FateLoopType.Loop:
					this.currentLoopIndex++;

					// A loopCount of -1 (the default) loops forever. Otherwise play stops after
					// loopCount wraps, e.g. 3 stops on the third wrap.
					if(this.currentLoopCount > -1 && this.currentLoopIndex >= this.currentLoopCount)
					{
						shouldPause = true;
					}
					else
					{
						this._currentSequenceTime = this.currentSequence.duration + this._currentSequenceTime % this.currentSequence.duration;
					}
					break;
				}
			}
		}
		else
		{
			if(this._currentSequenceTime >= this.currentSequence.duration)
			{
				switch(this.currentLoopType)
				{
				case FateLoopType.Once:
					shouldPause = true;
					this._currentSequenceTime = this.currentSequence.duration;
					break;
				case FateLoopType.Loop:
					this.currentLoopIndex++;

					if(this.currentLoopCount > -1 && this.currentLoopIndex >= this.currentLoopCount)
					{
						shouldPause = true;
					}
					else
					{
						// Keeps the overshoot past the end: with duration 2.0, a time of 2.05
						// wraps to 0.05 instead of restarting at 0.
						this._currentSequenceTime = this._currentSequenceTime % this.currentSequence.duration;
					}
					break;
				}
			}
		}

		if(shouldPause)
		{
			// Read before Pause so the callback fires only on the frame that stops a playing
			// animation. Later paused Updates reach this branch again, but isDone is then false.
			bool isDone = !this._isPaused && this.AnimationCompleted != null;

			this.Pause();

			if(isDone)
			{
				// Pins the time to the exact end in the play direction so handlers see the final
				// frame time.
				if(this._isReverse)
					this._currentSequenceTime = 0.0f;
				else
					this._currentSequenceTime = this.currentSequence.duration;

				this.AnimationCompleted(this, this.currentSequence);
			}
		}
		
		// Runs even while paused, so changes to layer visibility, tint or sprite colors still
		// show.
		this.Draw();
	}
	//====================================================================================================
	/// <summary>
	/// Only call this if you realllllly need to redraw manually.
	/// </summary>
	//====================================================================================================
	public void Draw()
	{
		// A destroyed Unity object compares equal to null. This stops property setters or
		// callbacks from drawing after destruction.
		if(this == null)
			return;

		// Rebuilds the lookup dictionaries from the serialized lists before they are used, on
		// every Draw.
		this.RestoreData();

		//draw the current animation
		if(this.currentSequence.layers != null)
		{
			// Seconds per frame, e.g. 1/24 ≈ 0.0417 at 24 fps.
			float frameDuration = 1.0f / this.currentSequence.fps;

			for(int i = 0, l=this.currentSequence.layers.Length; i < l; i++)
			{
				this.updateLayer = this.currentSequence.layers[i];
				// Layers that SetupSequences left without a game object (those with no frames) are
				// skipped.
				if(this.updateLayer.gameObject != null)
				{
					//find the frames we're tweening towards and from
					this.updateFrameA = this.updateLayer.frames[0];
					this.updateFrameB = this.updateLayer.frames[0];
					// Finds the keyframe pair around the current time. A is the last keyframe
					// reached and B is the next one; on the last keyframe B equals A. Example:
					// keyframes at frames 0, 10 and 20 at 10 fps give A=10 and B=20 at 1.5
					// seconds.
					for(int j = 0, k=this.updateLayer.frames.Length; j < k; j++)
					{
						this.updateFrameA = this.updateLayer.frames[j];
						this.updateFrameB = this.updateLayer.frames[(j == k-1) ? j : j+1];
						if(this._currentSequenceTime < this.updateFrameB.frameIndex * frameDuration)
						{
							break;
						}
					}
					float timeA = this.updateFrameA.frameIndex / this.currentSequence.fps;
					float timeB = this.updateFrameB.frameIndex / this.currentSequence.fps;
					this.updateVisible = this.GetLayerVisibility(this.updateLayer.name);
					bool isPlaceholder = this.GetLayerPlaceholder(this.updateLayer.name);
					// symbolID 0 marks an empty keyframe. A hidden layer is still updated when it
					// is a placeholder, but it stays inactive because SetActive receives the
					// visibility flag.
					if(this.updateFrameA.symbolID == 0 || (!this.updateVisible && !isPlaceholder))
					{
						this.updateLayer.gameObject.SetActive(false);
					}
					else
					{
						this.updateLayer.gameObject.SetActive(this.updateVisible);
						//determine the animation frame
						FateLibraryItemData itemData = this.libraryItemsByID[this.updateFrameA.symbolID];
						this.updateLayer.sprite.offset = itemData.offset / pixelsPerMeter;
						// Frames elapsed since keyframe A. Example: timeA 1.0, time 1.35 at 10 fps
						// gives 3. With firstFrame 2 the symbol shows frame 5, which a 4-frame
						// Loop symbol wraps to 1 and a PlayOnce symbol holds at 3.
						int currentAnimationFrame = Mathf.FloorToInt((this._currentSequenceTime - timeA) / frameDuration);
						int symbolFrame = this.updateFrameA.firstFrame;
						if(this.updateFrameA.loop != FateFrameLoopType.SingleFrame)
						{
							//this may throw errors because the number of frames that flash reports in MovieClips is not always correct.
							//observed: Stop/PlayOnce layers report the wrong frame count
							symbolFrame = this.updateFrameA.firstFrame + currentAnimationFrame;
							if(symbolFrame > itemData.frames - 1)
							{
								switch(this.updateFrameA.loop)
								{
								case FateFrameLoopType.SingleFrame:
									symbolFrame = this.updateFrameA.firstFrame;
									break;
								case FateFrameLoopType.Loop:
									symbolFrame %= itemData.frames;
									break;
								default:
									//play once
									symbolFrame = itemData.frames - 1;
									break;
								}
							}
						}

						// The final clamp into 0..frames-1 covers a SingleFrame firstFrame that is
						// out of range and a negative count from a time before keyframe A.
						if(symbolFrame + 1 > itemData.frames)
						{
							symbolFrame = itemData.frames - 1;
						}

						if(symbolFrame < 0)
						{
							symbolFrame = 0;
						}
						
						this.updateLayer.sprite.UpdateSprite(this.spriteCollectionData, itemData.name, symbolFrame);
						//if there is a tween, determine how far into the tween we are
						this.updateX = this.updateFrameA.x;
						this.updateY = this.updateFrameA.y;
						this.updateScaleX = this.updateFrameA.scaleX;
						this.updateScaleY = this.updateFrameA.scaleY;
						this.updateSkewX = this.updateFrameA.skewX;
						this.updateSkewY = this.updateFrameA.skewY;
						this.updateAlpha = this.updateFrameA.alpha;
						this.updateTintColor = this.updateFrameA.tintColor;
						this.updateTintPercent = this.updateFrameA.tintPercent;
						// Tweens only between two distinct keyframes that both hold a symbol, and
						// only when A is marked as tweening. Otherwise A's values are held until
						// B.
						if(this.updateFrameA.frameIndex != this.updateFrameB.frameIndex && this.updateFrameA.tween && this.updateFrameA.symbolID != 0 && this.updateFrameB.symbolID != 0)
						{
							//perform bezier interpolation between frame a and frame b.
							float time = this._currentSequenceTime;
							//emulate frame by frame by dropping to nearest frame time.
							if(this.emulateFrameByFrame)
							{
								// Snaps down to the start of the current frame: at 24 fps, 0.1 s
								// becomes about 0.083 s.
								time = this._currentSequenceTime - (this._currentSequenceTime % (1.0f / this.currentSequence.fps));
							}

							// Progress runs from 0 at keyframe A to 1 at keyframe B.
							float tweenTime = (time - timeA) / (timeB - timeA);
							//evaluate the Bezier curve of the tween to get the eased progress.
							float slope = this.TweenCurveValue(this.updateFrameA.tweenCurve, tweenTime);
							// Unclamped so that curves with control values outside 0..1 can
							// overshoot.
							this.updateX = Mathf.LerpUnclamped(this.updateFrameA.x, this.updateFrameB.x, slope);
							this.updateY = Mathf.LerpUnclamped(this.updateFrameA.y, this.updateFrameB.y, slope);
							this.updateScaleX = Mathf.LerpUnclamped(this.updateFrameA.scaleX, this.updateFrameB.scaleX, slope);
							this.updateScaleY = Mathf.LerpUnclamped(this.updateFrameA.scaleY, this.updateFrameB.scaleY, slope);
							this.updateSkewX = Mathf.LerpUnclamped(this.updateFrameA.skewX, this.updateFrameB.skewX, slope);
							this.updateSkewY = Mathf.LerpUnclamped(this.updateFrameA.skewY, this.updateFrameB.skewY, slope);
							this.updateAlpha = Mathf.LerpUnclamped(this.updateFrameA.alpha, this.updateFrameB.alpha, slope);
							this.updateTintColor = Color.LerpUnclamped(this.updateFrameA.tintColor, this.updateFrameB.tintColor, slope);
							this.updateTintPercent = Mathf.LerpUnclamped(this.updateFrameA.tintPercent, this.updateFrameB.tintPercent, slope);
						}
						if(this.tint && this.GetLayerShouldTint(this.updateLayer.name))
						{
							// The animation tint blends over the frame tint by tintPercent, and
							// the animation's percent then replaces the frame's. Layers listed in
							// tintLayers are left out.
							this.updateTintColor = Color.Lerp(this.updateTintColor, this._tintColor, this._tintPercent);
							this.updateTintPercent = this._tintPercent;
						}
						// Converts pixels to world units: x 200 with pixelsPerMeter 100 gives 2.
						this.updateX /= pixelsPerMeter;
						this.updateY /= pixelsPerMeter;
						Matrix4x4 skewMatrix = MatrixFromProps(this.updateScaleX, this.updateScaleY, this.updateSkewX, this.updateSkewY);
						// Passes the 2D matrix as a, b, c, d (m00, m10, m01, m11), followed by the
						// translation.
						this.updateLayer.sprite.SetTransform(
							skewMatrix[0,0],
							skewMatrix[1,0],
							skewMatrix[0,1],
							skewMatrix[1,1],
							this.updateX,
							this.updateY
						);
						//Use the updateTintColor passed in by the frame data if the tween says no modifications, but the frame data says modifications.
						if(!this.updateFrameA.tint && !this.updateFrameB.tint && !this.tint)
						{
							this.updateTintColor = Color.white;
							this.updateTintPercent = 0.0f;
						}
						//Override colors if the sprite colorMode dictates
						switch(this.updateLayer.sprite.colorMode)
						{
							case FateSpriteColorMode.OverrideColorAndAlpha:
								this.updateTintColor = this.updateLayer.sprite.color;
								this.updateTintPercent = 1.0f;
								this.updateAlpha = this.updateLayer.sprite.color.a;
								break;
							case FateSpriteColorMode.OverrideColor:
								this.updateTintColor = this.updateLayer.sprite.color;
								this.updateTintPercent = 1.0f;
								break;
							case FateSpriteColorMode.OverrideAlpha:
								this.updateAlpha = this.updateLayer.sprite.color.a;
								break;
							case FateSpriteColorMode.Normal:
							default:
								//do nothing.
								break;
						}
						//apply the animation's alpha after all other calculations.
						this.updateAlpha *= this.alpha;
						//render sprite
						this.updateLayer.sprite.SetColor(this.updateAlpha, this.updateTintColor, this.updateTintPercent);
						// Per-frame visibility only toggles the renderer; the object stays active.
						this.updateLayer.gameObject.GetComponent<Renderer>().enabled = this.updateFrameA.visible;
					}
				}
			}
		}

		// Runs after the per-layer pass, so the component-wide visible flag hides every layer
		// while each frame's visible flag still hides its own.
		if(this.layers != null)
		{
			foreach(GameObject go in this.layers)
			{
				if(go.GetComponent<Renderer>() != null)
					go.GetComponent<Renderer>().enabled &= this.visible;
			}
		}
	}
	//called from Draw
	Matrix4x4 MatrixFromProps(float scaleX, float scaleY, float skewX, float skewY)
	{
		// cos(skewX+90) equals -sin(skewX) and sin(skewX+90) equals cos(skewX). The columns are
		// therefore the x axis (cos skewY, sin skewY) and the y axis (-sin skewX, cos skewX).
		// Equal skews give a plain rotation.
		float sx = Mathf.Cos((skewX + 90.0f) * Mathf.Deg2Rad);
		float sy = Mathf.Sin(skewY * Mathf.Deg2Rad);
		float cx = Mathf.Sin((skewX + 90.0f) * Mathf.Deg2Rad);
		float cy = Mathf.Cos(skewY * Mathf.Deg2Rad);

		//create skew matrix
		Matrix4x4 skew = Matrix4x4.identity;
		skew.SetRow(0, new Vector4(cy, sx, 0, 0));
		skew.SetRow(1, new Vector4(sy, cx, 0, 0));

		//create scale matrix
		Matrix4x4 scale = Matrix4x4.identity;
		scale.SetRow(0, new Vector4(scaleX, 0, 0, 0));
		scale.SetRow(1, new Vector4(0, scaleY, 0, 0));

		//combine matrices
		skew *= scale;
		return skew;
	}
	//called from Draw
	float TweenCurveValue(Vector2[] curve, float time)
	{
		// Cubic Bezier weights at parameter time. Only the y of each control point is used, and
		// time drives the curve directly. Example: y values 0, 0, 1, 1 at time 0.5 give 0.375 +
		// 0.125 = 0.5.
		float p0 = Mathf.Pow(1.0f - time, 3.0f);
		float p1 = 3 * time * Mathf.Pow(1.0f - time, 2.0f);
		float p2 = 3 * Mathf.Pow(time, 2.0f) * (1.0f - time);
		float p3 = Mathf.Pow(time, 3.0f);

		// Needs four control points. Frames without a tween never get here, because Draw checks
		// the tween flag first.
		return p0 * curve[0].y + p1 * curve[1].y + p2 * curve[2].y + p3 * curve[3].y;
	}
	//called from SetSequence
	void UpdateLayerNames()
	{
		if(this.currentSequence.layers != null)
		{
			for(int i = 0, l=this.currentSequence.layers.Length; i < l; i++)
			{
				this.updateLayer = this.currentSequence.layers[i];
				if(this.updateLayer.gameObject != null)
				{
					this.updateLayer.gameObject.name = i + "-" + this.updateLayer.name;
				}
			}
		}
	}
	//quick call for setting a sequence by percentage.
	public void SetSequencePercent(string sequenceName, float percent)
	{
		this.SetSequence(sequenceName, 0.0f, true, false, FateLoopType.Once, -1);
		// Goes through the setter with a Once loop, so the time is clamped: percent 0.5 of a
		// 2-second sequence gives 1.0, and values past 1 stop at the end.
		this.currentSequenceTime = this.currentSequence.duration * percent;
	}
	//quick helper for setting a sequence by percent.
	public void SetSequencePercent(float percent)
	{
		this.currentSequenceTime = this.currentSequence.duration * percent;
	}
	//sets to an index specified by the inspector
	public void SetSequenceToDefault()
	{
		this.SetSequence(this.sequencesByNameKeys[this.defaultSequenceIndex], 0.0f, true, false, this.defaultLoopType);
	}
	//sets visible sequence. Doesn't play it unless pause is false.
	public void SetSequence(string sequenceName, float startTime = 0.0f, bool pause = true, bool reverse = false, FateLoopType loopType = FateLoopType.Once, int loopCount = -1)
	{
		this._shouldDefault = false;
		if(this.sequencesByName.ContainsKey(sequenceName))
		{
			this.currentSequence = this.sequencesByName[sequenceName];
		}
		else
		{
			// An unknown name falls back to the first parsed sequence with a warning.
			this.currentSequence = this.sequencesByNameValues[0];
			Debug.LogWarning("Sequence Does Not Exist: '" + sequenceName + "'. Using Sequence Instead: '" + this.currentSequence.name + "'");
		}
		this.currentLoopType = loopType;
		this.currentLoopCount = loopCount;
		this.currentLoopIndex = 0;
		// Written to the field directly, so startTime is not wrapped or clamped here.
		this._currentSequenceTime = startTime;
		this._isPaused = pause;
		this._isReverse = reverse;
		this.UpdateLayerNames();
		this.Draw();
	}
	//play the visible sequence at the current time
	//if the animation is at the last frame, the animation starts at the start
	public void Play()
	{
		float useTime = this._currentSequenceTime;
		// A sequence that finished at the end restarts from the beginning.
		if(useTime == this.currentSequence.duration) useTime = 0.0f;
		this.SetSequence(this.currentSequence.name, useTime, false, false, this.currentLoopType, this.currentLoopCount);
	}
	//play a specific sequence from the begin
	public void Play(string sequenceName)
	{
		this.Play(sequenceName, 0.0f);
	}
	//plays the reverse of the visible sequence at the current time
	public void PlayBackward()
	{
		float useTime = this._currentSequenceTime;
		// Playing backward from the start jumps to the end first.
		if(useTime == 0.0f) useTime = this.currentSequence.duration;
		this.SetSequence(this.currentSequence.name, useTime, false, true, this.currentLoopType, this.currentLoopCount);
	}
	//plays a specific sequence in reverse from the end
	public void PlayBackward(string sequenceName)
	{
		// Unlike SetSequence, an unknown name does nothing here.
		if(this.sequencesByName.ContainsKey(sequenceName))
		{
			this.SetSequence(sequenceName, this.sequencesByName[sequenceName].duration, false, true);
		}
	}
	//plays the visible sequence at the given time
	public void Play(float startTime)
	{
		this.Play(this.currentSequence.name, startTime);
	}
	//plays a sequence specified by name at the given time
	public void Play(string sequenceName, float startTime)
	{
		this.SetSequence(sequenceName, startTime, false, false);
	}
	public void Play(string sequenceName, float startTime, FateLoopType loopType)
	{
		this.SetSequence(sequenceName, startTime, false, false, loopType);
	}
	public void Play(string sequenceName, float startTime, FateLoopType loopType, int loopCount)
	{
		this.SetSequence(sequenceName, startTime, false, false, loopType, loopCount);
	}
	public void Play(string sequenceName, FateLoopType loopType)
	{
		this.Play(sequenceName, 0.0f, loopType);
	}
	public void Play(string sequenceName, FateLoopType loopType, int loopCount)
	{
		this.Play(sequenceName, 0.0f, loopType, loopCount);
	}
	//FREEZE!
	public void Pause()
	{
		this._isPaused = true;
	}
	//play again from pause
	public void Resume()
	{
		this._isPaused = false;
	}
	//resets frame number and stops the animation at frame 0
	public void Stop()
	{
		this._isPaused = true;
		this._currentSequenceTime = 0.0f;
	}
	//Is the animation currently playing?// FALSE if the animation is just stopped at a certain frame
	public bool IsPlaying()
	{
		return !this._isPaused;
	}
	//Is this animation currently playing this sequence?
	public bool IsPlayingSequence(string sequenceName)
	{
		return this.currentSequence.name == sequenceName && !this._isPaused;
	}
	//force a layer to render as a placeholder
	public void SetLayerPlaceholder(string name, bool placeholder)
	{
		if(!placeholder)
		{
			// Removes every copy of the name.
			while(this.placeholderLayers.Contains(name))
			{
				this.placeholderLayers.Remove(name);
			}
		}
		else
		{
			if(!this.placeholderLayers.Contains(name))
				this.placeholderLayers.Add(name);
		}
		this.Draw();
	}
	//Whether a layer should appear as placeholder physics
	public bool GetLayerPlaceholder(string name)
	{
		return this.placeholderLayers.Contains(name);
	}
	//Resets all placeholders
	public void ResetLayerPlaceholder()
	{
		this.placeholderLayers = new List<string>();
	}
	//force a layer to appear/disappear
	public void SetLayerVisibility(string name, bool visible)
	{
		if(visible)
		{
			while(this.invisibleLayers.Contains(name))
			{
				this.invisibleLayers.Remove(name);
			}
		}
		else
		{
			if(!this.invisibleLayers.Contains(name))
				this.invisibleLayers.Add(name);
		}
		this.Draw();
	}
	//Whether a layer should appear
	public bool GetLayerVisibility(string name)
	{
		return !this.invisibleLayers.Contains(name);
	}
	//Resets all layer visiblities
	public void ResetLayerVisibility()
	{
		// Also clears placeholders. Nothing is redrawn until the next Draw.
		this.invisibleLayers = new List<string>();
		this.placeholderLayers = new List<string>();
	}
	// Resets all sprite override names
	public void ResetSpriteOverrideNames()
	{
		foreach (GameObject go in layers)
		{
			FateSprite fs = go.GetComponent<FateSprite>();
			if (fs != null)
			{
				fs.overrideSpriteName = null;
			}
		}
	}
	//lets you change what layers are tinted with the animation's settings
	public void SetLayerShouldTint(string name, bool shouldTint)
	{
		// tintLayers holds the layers to exclude, so enabling tint removes the name and disabling
		// it adds the name.
		if(shouldTint)
		{
			while(this.tintLayers.Contains(name))
			{
				this.tintLayers.Remove(name);
			}
		}
		else
		{
			if(!this.tintLayers.Contains(name))
				this.tintLayers.Add(name);
		}
		this.Draw();
	}
	//returns whether a layer takes the animation's tint.
	public bool GetLayerShouldTint(string name)
	{
		return !this.tintLayers.Contains(name);
	}
	//gets a FateSprite component given a layer name
	public FateSprite GetLayerSprite(string name)
	{
		if(this.currentSequence.layers != null)
		{
			foreach(FateLayerData layer in this.currentSequence.layers)
			{
				if(layer.name == name)
				{
					// Returns the first match only.
					return layer.gameObject.GetComponent<FateSprite>();
				}
			}
		}
		return null;
	}
	//gets a FateSprite component given a layer name
	public FateSprite GetLayerSpriteContaining(string name)
	{
		if(this.currentSequence.layers != null)
		{
			foreach(FateLayerData layer in this.currentSequence.layers)
			{
				if(layer.name.Contains(name))
				{
					return layer.gameObject.GetComponent<FateSprite>();
				}
			}
		}
		return null;
	}
	//gets an active FateSprite component given a layer name
	public FateSprite GetActiveLayerSpriteContaining(string name)
	{
		if(this.currentSequence.layers != null)
		{
			foreach(FateLayerData layer in this.currentSequence.layers)
			{
				if(layer.name.Contains(name))
				{ 
					if(layer.gameObject.activeSelf)
						return layer.gameObject.GetComponent<FateSprite>();
				}
			}
		}
		return null;
	}
	//gets a bunch of FateSprite components given a matching layer name
	public FateSprite[] GetLayerSprites(string name)
	{
		List<FateSprite> arr = new List<FateSprite>();
		if(this.currentSequence.layers != null)
		{
			foreach(FateLayerData layer in this.currentSequence.layers)
			{
				if(layer.name == name)
				{
					arr.Add(layer.gameObject.GetComponent<FateSprite>());
				}
			}
		}
		return arr.ToArray();
	}
	//gets a bunch of FateSprite components given a matching layer name
	public FateSprite[] GetLayerSpritesContaining(string name)
	{
		List<FateSprite> arr = new List<FateSprite>();
		if(this.currentSequence.layers != null)
		{
			foreach(FateLayerData layer in this.currentSequence.layers)
			{
				if(layer.name.Contains(name))
				{
					arr.Add(layer.gameObject.GetComponent<FateSprite>());
				}
			}
		}
		return arr.ToArray();
	}
	//Returns the current boundbox for the animation
	public Bounds GetCurrentBounds()
	{
		// Starts as a zero-size box at the object's position, so the result always contains that
		// point. Only active layers with a MeshRenderer are added.
		Bounds bounds = new Bounds(base.transform.position,Vector3.zero);

		if(this.currentSequence.layers != null)
		{
			foreach(FateLayerData layer in this.currentSequence.layers)
			{
				if(layer.gameObject.activeSelf && layer.gameObject.GetComponent<MeshRenderer>() != null)
				{
					bounds.Encapsulate(layer.gameObject.GetComponent<MeshRenderer>().bounds);
				}
			}
		}

		return bounds;
	}
	/// <summary>
	/// Creates one game object per layer index and shares it across all sequences: layer i of every
	/// sequence draws through layers[i]. The first sequence to reach an index sets that object's
	/// initial position from its layer's first frame.
	/// </summary>
	void SetupSequences()
	{
		//create game objects for drawing each layer
		this.layers = new List<GameObject>();
		this.tintLayers = new List<string>();
		//Used to create gameobjects for each layer based on the amount of layers in our JSON
		foreach(KeyValuePair<string, FateSequenceData> entry in this.sequencesByName)
		{
			FateSequenceData sequence = entry.Value;
			//only draw the first frame of the first animation
			int numLayers = sequence.layers.Length;
			for(int i = 0; i < numLayers; i++)
			{
				FateLayerData layer = sequence.layers[i];
				if(layer.frames == null || layer.frames.Length == 0)
					Debug.LogWarning("Removing layer [" + layer.name + "] because it has no frames. Make sure the Flash layer contains a symbol.");
				else
				{
					FateFrameData frame = layer.frames[0];
					GameObject go;
					FateSprite s;
					if(this.layers.Count <= i)
					{
						go = new GameObject();
						go.name = "layer_" + i;
						go.transform.parent = base.transform;
						go.transform.localPosition = Vector3.zero;
						go.transform.localRotation = Quaternion.identity;
						go.transform.localScale = Vector3.one;
						// Flash y grows downward, hence -y. The z value spaces layers by
						// layerOffset: layer 3 at 0.01 sits at 0.03.
						go.transform.localPosition = new Vector3(frame.x, -frame.y, layer.layerIndex * this.layerOffset);
						// Starts inactive; Draw activates the layers that have content.
						go.SetActive(false);
						s = go.AddComponent<FateSprite>();
						this.layers.Add(go);
					}
					else
					{
						go = this.layers[i];
						s = go.GetComponent<FateSprite>();
					}
					s.layerData = layer;
					layer.sprite = s;
					layer.gameObject = go;
					// Stored back so Draw finds the sprite and game object through
					// currentSequence.layers.
					sequence.layers[i] = layer;
					// Passing true removes the name from tintLayers, so every layer starts out
					// taking the animation tint.
					this.SetLayerShouldTint(layer.name, true);
				}
			}
		}
		// defaultSequenceIndex indexes sequences in parse order, after duplicates are removed.
		this.currentSequence = this.sequencesByNameValues[defaultSequenceIndex];
		this.UpdateLayerNames();
		if(base.transform.parent != null)
		{
			CuriousUtilities.SetLayerRecursive(base.gameObject, base.transform.parent.gameObject.layer);
		}
		else
		{
			CuriousUtilities.SetLayerRecursive(base.gameObject, base.gameObject.layer);
		}
	}

	void ParseJSON()
	{
		this.jsonData = SimpleJSON.JSONNode.Parse(this.jsonText.text);
		//fill the library object with data
		SimpleJSON.JSONNode libraryNode = this.jsonData["library"];
		this.ParseLibrary(libraryNode);
		//fill the animation object with data
		SimpleJSON.JSONNode sequencesNode = jsonData["sequences"];
		this.ParseSequences(sequencesNode);
		//update all serializable references
		this.RestoreData();
	}
	void ParseLibrary(SimpleJSON.JSONNode libraryNode)
	{
		this.libraryItemsByIDKeys = new List<int>();
		this.libraryItemsByIDValues = new List<FateLibraryItemData>();

		int numItems = libraryNode.Count;

		for(int i = 0; i < numItems; i++)
		{
			SimpleJSON.JSONNode item = libraryNode[i];
			FateLibraryItemData itemData = new FateLibraryItemData();
			itemData.id = item["id"].AsInt;
			itemData.name = item["name"];
			itemData.frames = item["frames"].AsInt;
			itemData.offset = new Vector2(item["offsetX"].AsFloat, item["offsetY"].AsFloat);

			this.libraryItemsByIDKeys.Add(itemData.id);
			this.libraryItemsByIDValues.Add(itemData);
		}
	}
	void ParseSequences(SimpleJSON.JSONNode sequencesNode)
	{
		this.sequencesByNameKeys = new List<string>();
		this.sequencesByNameValues = new List<FateSequenceData>();

		int numSequences = sequencesNode.Count;

		for(int i = 0; i < numSequences; i++)
		{
			FateSequenceData sequenceData = this.ParseSequence(sequencesNode[i]);

			//filter out any duplicate sequence names
			if(this.sequencesByNameKeys.Contains(sequenceData.name))
			{
				Debug.LogWarning("Ignoring Duplicate Sequence! [" + sequenceData.name + "]");
			}
			else
			{
				this.sequencesByNameKeys.Add(sequenceData.name);
				this.sequencesByNameValues.Add(sequenceData);
			}
		}
	}
	FateSequenceData ParseSequence(SimpleJSON.JSONNode sequenceNode)
	{
		SimpleJSON.JSONNode triggersNode = sequenceNode["triggers"];
		int numTriggers = (triggersNode != null) ? triggersNode.Count : 0;

		SimpleJSON.JSONNode layersNode = sequenceNode["layers"];
		int numLayers = layersNode.Count;

		FateSequenceData sequenceData = new FateSequenceData();
		sequenceData.name = sequenceNode["name"];
		sequenceData.fps = sequenceNode["fps"].AsFloat;
		sequenceData.frames = sequenceNode["frames"].AsInt;
		sequenceData.layers = new FateLayerData[numLayers];
		sequenceData.triggers = new FateTriggerData[numTriggers];
		// Length in seconds: 48 frames at 24 fps is 2.0.
		sequenceData.duration = sequenceData.frames / sequenceData.fps;
		//parse triggers
		int i = 0;
		for(i = 0; i < numTriggers; i++)
		{
			sequenceData.triggers[i] = this.ParseTrigger(triggersNode[i]);
		}
		//parse layers
		i = 0;
		for(i = 0; i < numLayers; i++)
		{
			sequenceData.layers[i] = ParseLayer(layersNode[i]);
			// The array position becomes the depth order used for z placement.
			sequenceData.layers[i].layerIndex = i;
		}

		return sequenceData;
	}
	FateTriggerData ParseTrigger(SimpleJSON.JSONNode triggerNode)
	{
		FateTriggerData triggerData = new FateTriggerData();
		triggerData.name = triggerNode["name"];
		triggerData.frameIndex = triggerNode["frame"].AsInt;
		return triggerData;
	}
	FateLayerData ParseLayer(SimpleJSON.JSONNode layerNode)
	{
		SimpleJSON.JSONNode framesNode = layerNode["frames"];
		int numFrames = framesNode.Count;

		FateLayerData layerData = new FateLayerData();
		layerData.name = layerNode["name"];
		layerData.frames = new FateFrameData[numFrames];

		int i = 0;
		
		//This section is dealing with tweening, and smoothing out the skew if necessary
		for(i = 0; i < numFrames; i++)
		{
			layerData.frames[i] = this.ParseFrame(framesNode[i]);
		}
		
		// Unwraps skew so that each tweened pair of keyframes is at most 180 degrees apart, which
		// makes the tween turn the short way. Example: skewX 170 followed by -170 differs by 340,
		// so the second value becomes 190 and the tween covers 20 degrees. The pairs are handled
		// in order, so an adjusted frame becomes the base for the next pair.
		for(i = 0; i < numFrames-1; i++)
		{
			FateFrameData tempFrame = layerData.frames[i];
			if(tempFrame.tween == true)
			{
				FateFrameData tempFrame2 = layerData.frames[i+1];
				while(Mathf.Abs(tempFrame2.skewX - tempFrame.skewX) > 180.0f)
				{
					Debug.Log ("Adjusting skewX on layer: " + layerData.name + ". This may produce unexpected results."); //can cause a minor artifact if a skew is massively changing.
					if(tempFrame2.skewX < tempFrame.skewX)
					{
						tempFrame2.skewX += 360.0f;
					}
					else
					{
						tempFrame2.skewX -= 360.0f;
					}
				}
				while(Mathf.Abs(tempFrame2.skewY - tempFrame.skewY) > 180.0f)
				{
					Debug.Log ("Adjusting skewY on layer: " + layerData.name + ". This may produce unexpected results.");
					if(tempFrame2.skewY < tempFrame.skewY)
					{
						tempFrame2.skewY += 360.0f;
					}
					else
					{
						tempFrame2.skewY -= 360.0f;
					}
				}
				
				// Written back into the array so Draw later reads the adjusted skew.
				layerData.frames[i+1] = tempFrame2;
			}
		}
		
		return layerData;
	}
	FateFrameData ParseFrame(SimpleJSON.JSONNode frameNode)
	{
		FateFrameData frameData = new FateFrameData();
		frameData.frameIndex = frameNode["frameIndex"].AsInt;
		frameData.symbolID = frameNode["id"].AsInt;
		string loopStr = frameNode["loop"];
		// An unknown or missing loop string leaves the enum's default value.
		if(loopStr == "single")
		{
			frameData.loop = FateFrameLoopType.SingleFrame;
		}
		if(loopStr == "once")
		{
			frameData.loop = FateFrameLoopType.PlayOnce;
		}
		if(loopStr == "loop")
		{
			frameData.loop = FateFrameLoopType.Loop;
		}
		frameData.firstFrame = frameNode["firstFrame"].AsInt;
		frameData.alpha = frameNode["alpha"].AsFloat;
		frameData.visible = frameNode["visible"].AsBool;
		frameData.x = frameNode["x"].AsFloat;
		frameData.y = frameNode["y"].AsFloat;
		frameData.scaleX = frameNode["scaleX"].AsFloat;
		frameData.scaleY = frameNode["scaleY"].AsFloat;
		frameData.skewX = frameNode["skewX"].AsFloat;
		frameData.skewY = frameNode["skewY"].AsFloat;
		// A tween exists when the key is present, and it must carry four control points.
		frameData.tween = (frameNode["tween"] != null);
		if(frameData.tween)
		{
			frameData.tweenCurve = new Vector2[4];
			frameData.tweenCurve[0] = new Vector2(frameNode["tween"].AsArray[0]["x"].AsFloat, frameNode["tween"].AsArray[0]["y"].AsFloat);
			frameData.tweenCurve[1] = new Vector2(frameNode["tween"].AsArray[1]["x"].AsFloat, frameNode["tween"].AsArray[1]["y"].AsFloat);
			frameData.tweenCurve[2] = new Vector2(frameNode["tween"].AsArray[2]["x"].AsFloat, frameNode["tween"].AsArray[2]["y"].AsFloat);
			frameData.tweenCurve[3] = new Vector2(frameNode["tween"].AsArray[3]["x"].AsFloat, frameNode["tween"].AsArray[3]["y"].AsFloat);
		}
		frameData.tint = (frameNode["tintColor"] != null);
		if(frameData.tint)
		{
			frameData.tintColor = FateUtils.HexToColor(frameNode["tintColor"]);
			frameData.tintPercent = frameNode["tintPercent"].AsFloat;
		}
		else
		{
			// Untinted frames store white at 100%. Draw discards this when neither keyframe nor
			// the animation tints.
			frameData.tintColor = Color.white;
			frameData.tintPercent = 1.0f;
		}

		return frameData;
	}

	//Restoring serialized fields
	public void RestoreData()
	{
		//Make sure that these fields are set properly.
		if(this.invisibleLayers == null)
		{
			this.invisibleLayers = new List<string>();
		}
		if(this.placeholderLayers == null)
		{
			this.placeholderLayers = new List<string>();
		}
		if(this.tintLayers == null)
		{
			this.tintLayers = new List<string>();
		}
		
		int numKeys;
		int i;
		// Unity does not serialize Dictionary, so lookups are kept as parallel key and value lists
		// and rebuilt here. Keys and values must have equal length and matching order, and a
		// repeated key makes Dictionary.Add throw.
		if(this.libraryItemsByIDKeys != null)
		{
			this.libraryItemsByID = new Dictionary<int, FateLibraryItemData>();
			numKeys = this.libraryItemsByIDKeys.Count;
			for(i = 0; i < numKeys; i++)
			{
				this.libraryItemsByID.Add(this.libraryItemsByIDKeys[i], this.libraryItemsByIDValues[i]);
			}
		}
		if(this.sequencesByNameKeys != null)
		{
			this.sequencesByName = new Dictionary<string, FateSequenceData>();
			numKeys = this.sequencesByNameKeys.Count;
			for(i = 0; i < numKeys; i++)
			{
				this.sequencesByName.Add(this.sequencesByNameKeys[i], this.sequencesByNameValues[i]);
			}
		}
	}
	
	public CustomYieldInstruction WaitForFateAnimationComplete()
	{
		return new WaitForFateAnimationComplete(this);
	}

	void OnDrawGizmosSelected()
	{
		Bounds bounds = this.GetCurrentBounds();
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(bounds.center, bounds.size);
	}
}
