/*
 * Runs the search form: a keyword field, New and Popular toggles, mechanic filters and a par
 * slider. The toggles and filters are held as on/off flags in QueryOptions, and the slider value
 * is held in par. Start animates the panel in and sets the starting flags, and Update follows
 * scroll and slider drags every frame. Releasing SearchButton hides the window through its
 * SearchManager, turns the flags into the manager's QueryList and calls StartManager. Hide
 * animates the panel out and destroys the GameObject when the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Timers;
using DG.Tweening;

public class SearchWindow : MonoBehaviour
{
	public InputField KeywordField;
	public tk2dUIItem[] items;

	public tk2dUIItem[] toggles;
	public tk2dUIItem[] mechanics;
	public tk2dUIItem keywordErase;

	public tk2dUIScrollableArea scrollArea;
	public Transform leftBar;
	public Transform rightBar;
	public tk2dUIItem slider;

	/// <summary>
	/// Par chosen on the slider, from 0 to 99. A value of 0 means no par range is sent, and the
	/// label shows a dash.
	/// </summary>
	int par;
	bool isDown;
	Vector2 startPos;
	float sliderStartPosX;
	tk2dUIItem downItem;
	float scrollerStart;
	bool didScroll;
	bool isScrollDown;

	[HideInInspector]
	public SearchManager manager;

	Tween bgTween;

	/// <summary>
	/// Keys must match the GameObject names of the toggle and mechanic items, because ToggleButton
	/// and ToggleMechanic index by btn.name and throw on a missing key. Every key starts true, but
	/// SetupToggles flips each listed item once, so an item listed once starts off.
	/// </summary>
	Dictionary<string, bool> QueryOptions = new Dictionary<string, bool>
	{
		{ "NewToggle", true },
		{ "PopularToggle", true },
		{ "Mechanic-down", true },
		{ "Mechanic-up", true },
		{ "Mechanic-updown", true },
		{ "Mechanic-seesaw", true },
		{ "Mechanic-tarpit", true },
		{ "Mechanic-teleporter", true },
		{ "Mechanic-rebound", true },
		{ "Mechanic-boost", true },
		{ "Mechanic-paintgrate", true },
		{ "Mechanic-flipflop", true },
		{ "Mechanic-pusher", true },
		{ "Mechanic-pather", true },
		{ "Mechanic-patrol", true },
		{ "Mechanic-breakaway", true },
		{ "Mechanic-laser", true }
	};

	void Start()
	{
		SetupSlider();
		UpdateSlider();

		SetupToggles();

		// The keyword canvas is given the camera on the manager's own manager, then placed in
		// world space at the window's origin with a zero size delta.
		Canvas canvas = this.transform.Find("Content/KeywordCanvas").GetComponent<Canvas>();
		canvas.worldCamera = this.manager.manager.GetComponent<Camera>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		canvas.renderMode = RenderMode.WorldSpace;
		canvas.transform.localPosition = Vector3.zero;
		canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

		float duration = 0.25f;

		tk2dSlicedSprite bgSprite = transform.Find("BG").GetComponent<tk2dSlicedSprite>();
		// The authored alpha is read before it is zeroed, so the fade-in ends where the scene set
		// it. The content slides in from x 2048, starting halfway through that fade at 0.125 s.
		float targetAlpha = bgSprite.color.a;
		bgTween.Kill();
		bgSprite.color = new Color(bgSprite.color.r, bgSprite.color.g, bgSprite.color.b, 0f);
		bgTween = DOTween.ToAlpha(() => bgSprite.color, x => bgSprite.color = x, targetAlpha, duration).SetEase(Ease.OutCubic);

		var content = this.transform.Find("Content");
		DOTween.Kill(content);
		content.SetLocalPosX(2048f);
		content.DOLocalMoveX(0, duration).SetEase(Ease.OutCubic).SetDelay(duration * 0.5f);
	}

	public void Hide()
	{
		// Unhooks all input first, so the closing window ignores taps. When the object is later
		// destroyed and OnDisable runs again, removing handlers that are already gone does
		// nothing.
		this.OnDisable();

		float duration = 0.25f;

		tk2dSlicedSprite bgSprite = transform.Find("BG").GetComponent<tk2dSlicedSprite>();
		bgTween.Kill();
		// The content slides out at once while the background fade waits 0.125 s, so the object is
		// destroyed about 0.375 s after Hide.
		bgTween = DOTween.ToAlpha(() => bgSprite.color, x => bgSprite.color = x, 0f, duration).SetEase(Ease.OutCubic).SetDelay(duration * 0.5f).OnComplete(() => DestroySelf());

		var content = this.transform.Find("Content");
		DOTween.Kill(content);
		content.DOLocalMoveX(2048f, duration).SetEase(Ease.OutCubic);
	}

	void DestroySelf()
	{
		GameObject.Destroy(this.gameObject);
	}

	void OnEnable()
	{
		this.scrollArea.backgroundUIItem.OnDownUIItem += HandleScrollDown;
		this.scrollArea.backgroundUIItem.OnReleaseUIItem += HandleScrollRelease;
		this.slider.OnDownUIItem += HandleSliderDown;
		this.slider.OnReleaseUIItem += HandleSliderRelease;
		this.keywordErase.OnClickUIItem += HandleEraseKeyword;

		foreach (tk2dUIItem item in toggles)
		{
			item.OnClickUIItem += HandleToggleClick;
		}

		foreach (tk2dUIItem item in mechanics)
		{
			item.OnClickUIItem += HandleMechanicClick;
		}

		foreach (tk2dUIItem item in items)
		{
			item.OnDownUIItem += HandleDown;
			item.OnReleaseUIItem += HandleRelease;
		}
	}

	void OnDisable()
	{
		this.scrollArea.backgroundUIItem.OnDownUIItem -= HandleScrollDown;
		this.scrollArea.backgroundUIItem.OnReleaseUIItem -= HandleScrollRelease;
		this.slider.OnDownUIItem -= HandleSliderDown;
		this.slider.OnReleaseUIItem -= HandleSliderRelease;
		this.keywordErase.OnClickUIItem -= HandleEraseKeyword;

		foreach (tk2dUIItem item in toggles)
		{
			item.OnClickUIItem -= HandleToggleClick;
		}

		foreach (tk2dUIItem item in mechanics)
		{
			item.OnClickUIItem -= HandleMechanicClick;
		}

		foreach (tk2dUIItem item in items)
		{
			item.OnDownUIItem -= HandleDown;
			item.OnReleaseUIItem -= HandleRelease;
		}
	}

	void HandleScrollDown(tk2dUIItem item)
	{
		this.scrollerStart = Input.mousePosition.y;
		this.didScroll = false;
		this.isScrollDown = true;
	}

	void HandleScrollRelease(tk2dUIItem item)
	{
		this.didScroll = false;
		this.isScrollDown = false;
		this.manager.manager.isInteracting = false;
	}

	void HandleEraseKeyword(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
		this.KeywordField.text = string.Empty;
	}

	void HandleToggleClick(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
		this.ToggleButton(item.transform);
	}

	void HandleMechanicClick(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);
		this.ToggleMechanic(item.transform);
	}

	void HandleSliderDown(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);

		this.manager.manager.isInteracting = true;
		this.isDown = true;
		// The touch start is kept in world space next to the slider's starting local x. Update
		// then moves the slider by the world-space x distance the touch has travelled.
		this.startPos = Camera.main.ScreenToWorldPoint(item.Touch.position);
		this.sliderStartPosX = this.slider.transform.localPosition.x;
		this.downItem = item;
	}

	void HandleSliderRelease(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All, 1, 1);
		this.manager.manager.isInteracting = false;
		this.isDown = false;
	}

	void Update()
	{
		if (this.isScrollDown)
		{
			// A press counts as a scroll once it has moved more than 1% of the screen height. For
			// example, on a 1080-pixel-tall screen that is more than 10.8 pixels, and from then on
			// the manager is flagged as interacting.
			if (Mathf.Abs(this.scrollerStart - Input.mousePosition.y) > (Screen.height * 0.01f))
			{
				this.didScroll = true;
				this.manager.manager.isInteracting = true;
			}
		}

		if (this.isDown)
		{
			Vector2 pos = Camera.main.ScreenToWorldPoint(this.downItem.Touch.position);
			float posX = this.sliderStartPosX + (pos.x - this.startPos.x);

			// Clamps the slider between the two bar ends, so progress in UpdateSlider stays within
			// 0 to 1.
			if (posX <= this.leftBar.localPosition.x)
			{
				posX = this.leftBar.localPosition.x;
			}
			if (posX >= this.rightBar.localPosition.x)
			{
				posX = this.rightBar.localPosition.x;
			}

			this.slider.transform.SetLocalPosX(posX);
		}

		// Runs every frame, dragged or not, so the label always matches the slider position.
		UpdateSlider();
	}

	void SetupSlider()
	{
		this.slider.transform.SetLocalPosX(this.leftBar.localPosition.x);
	}

	void UpdateSlider()
	{
		// Progress is the slider's fraction of the way from leftBar to rightBar, and par is that
		// fraction times 99, rounded down. For example, halfway gives 49.5, so par is 49, and the
		// right end gives 99.
		float progress = (this.slider.transform.localPosition.x - this.leftBar.localPosition.x) / (this.rightBar.localPosition.x - this.leftBar.localPosition.x);
		this.par = Mathf.FloorToInt(progress * 99);
		Text text = this.slider.transform.Find("Text").GetComponent<Text>();
		text.text = this.par.ToString();
		if (this.par <= 0)
		{
			text.text = "–";
		}
	}

	void SetupToggles()
	{
		foreach (tk2dUIItem item in this.toggles)
		{
			// Each call flips a flag, turning the all-true defaults off and drawing the off state.
			this.ToggleButton(item.transform);
		}

		foreach (tk2dUIItem item in this.mechanics)
		{
			this.ToggleMechanic(item.transform);
		}
	}

	void ToggleButton(Transform btn)
	{
		this.QueryOptions[btn.name] = !this.QueryOptions[btn.name];

		float dur = 0.25f;

		tk2dSprite icon = btn.Find("Box/Icon").GetComponent<tk2dSprite>();
		Transform fill = btn.Find("Box/Fill");

		// Icon fades are tagged with the icon's instance id, so this kill stops only an earlier
		// fade before the new one starts. Fill tweens are killed by their transform.
		DOTween.Kill(icon.gameObject.GetInstanceID());
		DOTween.Kill(fill);

		if (this.QueryOptions[btn.name])
		{
			DOTween.ToAlpha(() => icon.color, x => icon.color = x, 1f, dur).SetEase(Ease.OutCubic).SetId(icon.gameObject.GetInstanceID());
			fill.DOScale(Vector3.one, dur).SetEase(Ease.OutCubic);
		}
		else
		{
			DOTween.ToAlpha(() => icon.color, x => icon.color = x, 0f, dur).SetEase(Ease.OutCubic).SetId(icon.gameObject.GetInstanceID());
			fill.DOScale(Vector3.zero, dur).SetEase(Ease.OutCubic);
		}
	}

	void ToggleMechanic(Transform btn)
	{
		this.QueryOptions[btn.name] = !this.QueryOptions[btn.name];

		tk2dSprite icon = btn.Find("Icon").GetComponent<tk2dSprite>();
		tk2dSlicedSprite border = btn.Find("Border").GetComponent<tk2dSlicedSprite>();

		if (this.QueryOptions[btn.name])
		{
			// A selected mechanic gets a lighter icon and a visible border in the saved theme
			// colour. An unselected one gets a darker icon and its border is hidden.
			icon.color = CuriousUtilities.GetRGBColor(113, 113, 113, 1);
			border.color = SaveManager.ThemeColor;
			border.gameObject.SetActive(true);
		}
		else
		{
			icon.color = CuriousUtilities.GetRGBColor(35, 35, 35, 1);
			border.gameObject.SetActive(false);
		}
	}

	void HandleDown(tk2dUIItem item)
	{
		// Kills any running scale tween, so a release bounce still in progress cannot overwrite
		// the 0.8 press scale.
		DOTween.Kill(item.transform, false);
		item.transform.localScale = Vector3.one * 0.8f;
	}

	void HandleRelease(tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1, 1);

		DOTween.Kill(item.transform, false);
		item.transform.DOScale(Vector3.one * 1, 0.25f).SetEase(Ease.OutBack, 5);

		float dur = 0.25f;

		// Both fills restart from zero scale. Fill-Black grows over 0.25 s and then snaps back to
		// zero. Fill-Color starts growing at 0.125 s, is set fully opaque, fades out from 0.25 s,
		// then also snaps back to zero. This leaves the button looking as it did before the press.
		DOTween.Kill(item.transform.Find("Fill-Black"));
		DOTween.Kill(item.transform.Find("Fill-Color"));

		item.transform.Find("Fill-Black").localScale = Vector3.zero;
		item.transform.Find("Fill-Color").localScale = Vector3.zero;

		item.transform.Find("Fill-Black").DOScale(Vector3.one, dur).SetEase(Ease.OutCubic).OnComplete(() => this.ResetScale(item.transform.Find("Fill-Black")));
		item.transform.Find("Fill-Color").DOScale(Vector3.one, dur).SetEase(Ease.OutCubic).SetDelay(dur * 0.5f);

		tk2dSlicedSprite sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();

		DOTween.Kill(sprite.gameObject.GetInstanceID());
		sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
		DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, dur)
			.SetEase(Ease.OutCubic)
			.SetDelay(dur)
			.OnComplete(() => this.ResetScale(item.transform.Find("Fill-Color")))
			.SetId(sprite.gameObject.GetInstanceID());

		switch (item.name)
		{
		case "SearchButton":
			// The window starts hiding before the query is built. this.manager still refers to the
			// SearchManager, because UnloadWindow only clears that manager's own reference to this
			// window.
			this.manager.UnloadWindow();
			this.Search();
			break;
		}
	}

	void ResetScale(Transform t)
	{
		t.localScale = Vector3.zero;
	}

	void Search()
	{
		// A new dictionary is made for each search, so no filter from an earlier search carries
		// over.
		this.manager.QueryList = new Dictionary<string, string>();

		// The keyword is sent as username, and only when it is not empty.
		if (!string.IsNullOrEmpty(this.KeywordField.text))
		{
			this.manager.QueryList.Add("username", this.KeywordField.text);
		}

		if (this.QueryOptions["NewToggle"])
		{
			this.manager.QueryList.Add("new", "1");
		}

		if (this.QueryOptions["PopularToggle"])
		{
			this.manager.QueryList.Add("popular", "1");
		}

		this.manager.QueryList.Add("par", this.par.ToString());

		// A par range is added only when a par is chosen: par plus or minus 10, clamped to 1 to
		// 99. For example, par 5 gives 1 to 15, and par 95 gives 85 to 99.
		if (this.par > 0)
		{
			int min = this.par - 10;
			int max = this.par + 10;

			if (min <= 1) 
			{ 
				min = 1;
			}

			if (max >= 99)
			{
				max = 99;
			}

			this.manager.QueryList.Add("parMin", min.ToString());
			this.manager.QueryList.Add("parMax", max.ToString());
		}

		// Each selected mechanic adds a mechanic_ key with the value 1. Unselected mechanics are
		// left out rather than sent as 0.
		if (this.QueryOptions["Mechanic-down"])
		{
			this.manager.QueryList.Add("mechanic_down", "1");
		}

		if (this.QueryOptions["Mechanic-up"])
		{
			this.manager.QueryList.Add("mechanic_up", "1");
		}

		if (this.QueryOptions["Mechanic-updown"])
		{
			this.manager.QueryList.Add("mechanic_updown", "1");
		}

		if (this.QueryOptions["Mechanic-seesaw"])
		{
			this.manager.QueryList.Add("mechanic_seesaw", "1");
		}

		if (this.QueryOptions["Mechanic-tarpit"])
		{
			this.manager.QueryList.Add("mechanic_tarpit", "1");
		}

		if (this.QueryOptions["Mechanic-teleporter"])
		{
			this.manager.QueryList.Add("mechanic_teleporter", "1");
		}

		if (this.QueryOptions["Mechanic-rebound"])
		{
			this.manager.QueryList.Add("mechanic_rebound", "1");
		}

		if (this.QueryOptions["Mechanic-boost"])
		{
			this.manager.QueryList.Add("mechanic_boost", "1");
		}

		if (this.QueryOptions["Mechanic-paintgrate"])
		{
			this.manager.QueryList.Add("mechanic_paintgrate", "1");
		}

		if (this.QueryOptions["Mechanic-flipflop"])
		{
			this.manager.QueryList.Add("mechanic_flipflop", "1");
		}

		if (this.QueryOptions["Mechanic-pusher"])
		{
			this.manager.QueryList.Add("mechanic_pusher", "1");
		}

		if (this.QueryOptions["Mechanic-pather"])
		{
			this.manager.QueryList.Add("mechanic_pather", "1");
		}

		if (this.QueryOptions["Mechanic-patrol"])
		{
			this.manager.QueryList.Add("mechanic_patrol", "1");
		}

		if (this.QueryOptions["Mechanic-breakaway"])
		{
			this.manager.QueryList.Add("mechanic_breakaway", "1");
		}

		if (this.QueryOptions["Mechanic-laser"])
		{
			this.manager.QueryList.Add("mechanic_laser", "1");
		}

		this.manager.StartManager();
	}
}
