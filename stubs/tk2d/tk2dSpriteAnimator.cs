// Stand-in for 2D Toolkit's tk2dSpriteAnimator (not the library): plays clips on the simulated clock and reports when a clip has played.
using System;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public int DefaultClipId;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	[NonSerialized] tk2dSpriteAnimationClip currentClip;
	[NonSerialized] float clipTime;
	[NonSerialized] bool playing;
	[NonSerialized] tk2dBaseSprite sprite;

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return currentClip; }
	}

	public bool Playing
	{
		get { return playing; }
	}

	public tk2dBaseSprite Sprite
	{
		get
		{
			if (sprite == null)
			{
				tk2dBaseSprite[] found = GetComponents<tk2dBaseSprite>();
				// When the object has no sprite, this stub adds a tk2dSprite. The tk2d animator
				// itself does not add one.
				sprite = found.Length > 0 ? found[0] : gameObject.AddComponent<tk2dSprite>();
			}
			return sprite;
		}
	}

	public tk2dSpriteAnimationClip DefaultClip
	{
		get
		{
			if (Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length)
			{
				return Library.clips[DefaultClipId];
			}
			// When the default clip id is out of range, this stub gives a blank clip. The tk2d
			// animator gives null.
			return GetClipByName("");
		}
	}

	// A clip missing from the library (art not shipped) becomes a blank one-frame clip that plays once.
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		if (Library == null)
		{
			Library = new tk2dSpriteAnimation();
		}
		tk2dSpriteAnimationClip clip = Library.GetClipByName(name);
		if (clip == null)
		{
			clip = new tk2dSpriteAnimationClip { name = name, frames = new[] { new tk2dSpriteAnimationFrame() }, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once };
			Array.Resize(ref Library.clips, Library.clips.Length + 1);
			Library.clips[Library.clips.Length - 1] = clip;
		}
		return clip;
	}

	public bool IsPlaying(string name)
	{
		return playing && currentClip != null && currentClip.name == name;
	}

	public void Play()
	{
		PlayFromFrame(0);
	}

	public void Play(string name)
	{
		Play(GetClipByName(name));
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		StartClip(clip, 0);
	}

	public void PlayFromFrame(int frame)
	{
		StartClip(currentClip != null ? currentClip : DefaultClip, frame);
	}

	public void PlayFromFrame(string name, int frame)
	{
		StartClip(GetClipByName(name), frame);
	}

	public void Stop()
	{
		playing = false;
	}

	public void StopAndResetFrame()
	{
		playing = false;
		SetFrame(0);
	}

	public void SetFrame(int frame)
	{
		if (currentClip == null)
		{
			currentClip = DefaultClip;
		}
		clipTime = frame;
		ShowFrame(frame);
	}

	void StartClip(tk2dSpriteAnimationClip clip, int frame)
	{
		currentClip = clip;
		playing = true;
		SetFrame(frame);
	}

	void ShowFrame(int frame)
	{
		if (frame >= 0 && frame < currentClip.frames.Length && currentClip.frames[frame] != null && currentClip.frames[frame].spriteCollection != null)
		{
			Sprite.Collection = currentClip.frames[frame].spriteCollection;
			Sprite.spriteId = currentClip.frames[frame].spriteId;
		}
	}

	void Update()
	{
		if (!playing || currentClip == null)
		{
			return;
		}
		int count = Mathf.Max(1, currentClip.frames.Length);
		int before = (int)clipTime;
		clipTime += Time.deltaTime * currentClip.fps;
		bool once = currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once || currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single;
		if (once && clipTime >= count)
		{
			clipTime = count - 1;
			playing = false;
			ShowFrame(count - 1);
			if (AnimationCompleted != null)
			{
				AnimationCompleted(this, currentClip);
			}
			return;
		}
		if (!once && clipTime >= count)
		{
			clipTime %= count;
		}
		if ((int)clipTime != before)
		{
			ShowFrame((int)clipTime);
		}
	}
}
