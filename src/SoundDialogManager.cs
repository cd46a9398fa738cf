/*
 * Runs the sound settings popup. OnEnable reads each channel's volume and mute state from
 * CuriousSound and hooks the items. Pressing a bar sets grabbedObject, which Update reads each
 * frame to turn the pointer x into a volume, and releasing the bar clears it. Update pushes both
 * volumes to CuriousSound every frame, whether or not a drag is in progress, and moves the knobs
 * and bar clips to match. OnDisable saves both volumes and both mute flags to PlayerPrefs and
 * unhooks the items.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Sound popup. Two sliders map a pointer x in [-285, 375] to a volume in [0, 1], and each
/// channel's icon toggles mute.
/// </summary>
public class SoundDialogManager : MonoBehaviour {
	public tk2dUIItem[] items;
	public Transform SFXStripe;
	public Transform MusicStripe;
	public tk2dClippedSprite SFXBar;
	public tk2dClippedSprite MusicBar;
	public Transform SFXSlider;
	public Transform MusicSlider;

	bool sfxMuted;
	bool musicMuted;

	/// <summary>
	/// These are defaults only; OnEnable replaces both with the CuriousSound values.
	/// </summary>
	private float currSFX = 0.75f;
	private float currMusic = 0.5f;
	private float minX = -285; //left
	private float maxX = 375; //right

	// Use this for initialization
	void Start () {
		tk2dSlicedSprite fade = transform.Find("Fade").GetComponent<tk2dSlicedSprite>();
		fade.dimensions = new Vector2(fade.dimensions.x, PersistantUI.instance.FindHeight()+PersistantUI.instance.FindOffset()*2);
	}

	void OnEnable(){
		currSFX = CuriousSound.instance.GetSFXChannelVolume();
		currMusic = CuriousSound.instance.GetMusicChannelVolume();
		if (CuriousSound.instance.IsSFXMuted) {
			// The mute or unmute method reapplies the state to CuriousSound and sets the stripe's
			// icon and colours to match it.
			MuteSFX();
		} else {
			UnmuteSFX();
		}
		if (CuriousSound.instance.IsMusicMuted) {
			MuteMusic();
		} else {
			UnmuteMusic();
		}

		foreach (tk2dUIItem item in items){
			item.OnDownUIItem += HandleDown;
			item.OnReleaseUIItem += HandleRelease;
		}
	}

	void OnDisable(){
		PlayerPrefs.SetFloat("sfxVolume", currSFX);
		PlayerPrefs.SetFloat("musicVolume", currMusic);
		// Mute flags are stored as bool strings, "True" or "False".
		PlayerPrefs.SetString("sfxMuted", CuriousSound.instance.IsSFXMuted.ToString());
		PlayerPrefs.SetString("musicMuted", CuriousSound.instance.IsMusicMuted.ToString());

		foreach (tk2dUIItem item in items){
			item.OnDownUIItem -= HandleDown;
			item.OnReleaseUIItem -= HandleRelease;
		}
	}

	void MuteSFX() {
		sfxMuted = true;
		CuriousSound.instance.SetMuteSFX(true);
		SFXStripe.Find("SFXIcon").GetComponent<tk2dSprite>().SetSprite("soundoff-btn");
		// Greys every child except the bar background to RGB 113, disabling TintObject first so
		// that it doesn't recolour them.
		foreach(Transform child in SFXStripe) {
    		// ignore bg
			if (child.name=="BarBG-SFX"){
				continue;
			}
			if (child.GetComponent<TintObject>()){
				child.GetComponent<TintObject>().enabled = false;
			}
			if (child.GetComponent<tk2dSprite>()){
				child.GetComponent<tk2dSprite>().color = CuriousUtilities.GetRGBColor(113,113,113,1);
			}
			if (child.GetComponent<tk2dClippedSprite>()){
				child.GetComponent<tk2dClippedSprite>().color = CuriousUtilities.GetRGBColor(113,113,113,1);
			}
			if (child.GetComponent<Text>()){
				child.GetComponent<Text>().color = CuriousUtilities.GetRGBColor(113,113,113,1);
			}
		}
	}

	void UnmuteSFX() {
		sfxMuted = false;
		CuriousSound.instance.SetMuteSFX(false);
		SFXStripe.Find("SFXIcon").GetComponent<tk2dSprite>().SetSprite("soundon-btn");
		foreach(Transform child in SFXStripe) {
    		// ignore bg
			if (child.name=="BarBG-SFX"){
				continue;
			}
			// Re-enabling TintObject and calling Tint restores the tint on children that have one.
			if (child.GetComponent<TintObject>()){
				child.GetComponent<TintObject>().enabled = true;
				child.GetComponent<TintObject>().Tint();
			}
		}
	}

	void MuteMusic() {
		musicMuted = true;
		CuriousSound.instance.SetMuteMusic(true);
		MusicStripe.Find("MusicIcon").GetComponent<tk2dSprite>().SetSprite("soundoff-btn");
		foreach(Transform child in MusicStripe) {
    		// ignore bg
			if (child.name=="BarBG-Music"){
				continue;
			}
			if (child.GetComponent<TintObject>()){
				child.GetComponent<TintObject>().enabled = false;
			}
			if (child.GetComponent<tk2dSprite>()){
				child.GetComponent<tk2dSprite>().color = CuriousUtilities.GetRGBColor(113,113,113,1);
			}
			if (child.GetComponent<tk2dClippedSprite>()){
				child.GetComponent<tk2dClippedSprite>().color = CuriousUtilities.GetRGBColor(113,113,113,1);
			}
			if (child.GetComponent<Text>()){
				child.GetComponent<Text>().color = CuriousUtilities.GetRGBColor(113,113,113,1);
			}
		}
	}

	void UnmuteMusic() {
		musicMuted = false;
		CuriousSound.instance.SetMuteMusic(false);
		MusicStripe.Find("MusicIcon").GetComponent<tk2dSprite>().SetSprite("soundon-btn");
		foreach(Transform child in MusicStripe) {
    		// ignore bg
			if (child.name=="BarBG-Music"){
				continue;
			}
			if (child.GetComponent<TintObject>()){
				child.GetComponent<TintObject>().enabled = true;
				child.GetComponent<TintObject>().Tint();
			}
		}
	}

	Transform grabbedObject;
	void HandleDown(tk2dUIItem item) {
		switch(item.name) {
			case "BarFill-SFX":
			// grab slider
			SFXSlider.DOKill();
			SFXSlider.localScale = Vector3.one*0.8f;
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1.0f, 1.0f);
			// Update drags this slider until the release clears grabbedObject.
			grabbedObject = SFXSlider;
			break;
			case "BarFill-Music":
			// grab slider
			MusicSlider.DOKill();
			MusicSlider.localScale = Vector3.one*0.8f;
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1.0f, 1.0f);
			grabbedObject = MusicSlider;
			break;
			case "SFXIcon":
			case "MusicIcon":
			item.transform.DOKill();
			item.transform.localScale = Vector3.one*0.8f;
			break;
		}
	}

	void HandleRelease(tk2dUIItem item) {
		switch(item.name) {
			case "BarFill-SFX":
			SFXSlider.DOKill();
			SFXSlider.DOScale(Vector3.one*1, 0.25f).SetEase(Ease.OutBack, 5f);
			CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1.0f, 1.0f);
			grabbedObject = null;
			break;
			case "BarFill-Music":
			MusicSlider.DOKill();
			MusicSlider.DOScale(Vector3.one*1, 0.25f).SetEase(Ease.OutBack, 5f);
			CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1.0f, 1.0f);
			grabbedObject = null;
			break;
			case "SFXIcon":
			item.transform.DOKill();
			item.transform.DOScale(Vector3.one*1, 0.25f).SetEase(Ease.OutBack, 5f);
			// The toggle is decided from this popup's own flag, not by asking CuriousSound.
			if (!sfxMuted) {
				MuteSFX();
			} else {
				UnmuteSFX();
			}
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1.0f, 1.0f);
			break;
			case "MusicIcon":
			item.transform.DOKill();
			item.transform.DOScale(Vector3.one*1, 0.25f).SetEase(Ease.OutBack, 5f);
			if (!musicMuted) {
				MuteMusic();
			} else {
				UnmuteMusic();
			}
			CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1.0f, 1.0f);
			break;
		}
	}

	// Update is called once per frame
	void Update () {
		if (grabbedObject!=null){
			// The slider is told apart by its transform name, so SFXSlider and MusicSlider must
			// keep those names.
			if (grabbedObject.name=="SFXSlider"){
				float newX = Mathf.Clamp(PersistantUI.instance.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition).x, minX, maxX);
				// Pointer x is clamped to the track, then scaled to 0..1. For example, x 45 gives
				// (45+285)/660 = 0.5, and x -400 clamps to -285 and gives 0.
				currSFX = (newX - minX) / (maxX - minX);
			}
			if (grabbedObject.name=="MusicSlider"){
				float newX = Mathf.Clamp(PersistantUI.instance.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition).x, minX, maxX);
				currMusic = (newX - minX) / (maxX - minX);
			}
		}

		CuriousSound.instance.SetSFXChannelVolume(currSFX);
		CuriousSound.instance.SetMusicChannelVolume(currMusic);

		// Maps the volume back onto the track, so 0.75 gives -285+660*0.75 = 210.
		float posSFX = minX+(maxX-minX)*currSFX;
		SFXSlider.localPosition = new Vector3(posSFX, SFXSlider.localPosition.y, SFXSlider.localPosition.z); //-285, 375

		float posMusic = minX+(maxX-minX)*currMusic;
		MusicSlider.localPosition = new Vector3(posMusic, MusicSlider.localPosition.y, MusicSlider.localPosition.z);

		// Clips each bar to its volume's share of the width, so a volume of 0.5 shows the left
		// half.
		SFXBar.ClipRect = new Rect(0,0,currSFX,1);
		MusicBar.ClipRect = new Rect(0,0,currMusic,1);
	}
}
