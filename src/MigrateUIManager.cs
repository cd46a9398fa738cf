/*
 * Runs an account-migration form with name, password and email fields and Migrate and Cancel
 * buttons. Each frame it slides the panel up while the on-screen keyboard is showing, keeps the
 * uGUI EventSystem matched to tk2d's input flag, and sets each field's placeholder and border from
 * its focus and text. Migrate locks the form, shows a localized status line on the button,
 * subscribes to NetworkManager's result events and starts its Migrate coroutine. Failure unlocks
 * the form and shows the error, while success plays a checkmark animation whose end loads the
 * Title scene, as Cancel and back do.
 */
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MigrateUIManager : MonoBehaviour
{
    // Singleton
    public static MigrateUIManager                  instance;

    // Components
    public EventSystem                              eventSystem;
	/// <summary>
	/// Each field needs children named Placeholder (Text) and Border (Image), because Update looks
	/// them up every frame and would throw on a missing one.
	/// </summary>
	public UnityEngine.UI.InputField[]            	InputFields;
	public UnityEngine.UI.InputField              	MigrateInputName;
	public UnityEngine.UI.InputField              	MigrateInputPass;
	public UnityEngine.UI.InputField              	MigrateInputEmail;
    public tk2dUIItem                               MigrateButton;
    public tk2dUIItem					            CancelButton;
    public tk2dSpriteAnimator				        MigrateCheckmark;

    /// <summary>
    /// True while the panel sits raised for the keyboard, so ShiftUI and ReturnUI start a tween
    /// only on a change of keyboard state rather than every frame.
    /// </summary>
    private bool                                    isKeyboard;
    private float                                   startY;

    private void Awake()
    {
        instance = this;
    }

	private void Start()
    {
        // Made once in Start: PersistantUI drops the back handler when it fires or a scene loads.
        PersistantUI.instance.OnAndroidBack += HandleBack;

        MigrateButton.OnDownUIItem              += HandleDown;
        MigrateButton.OnReleaseUIItem           += HandleRelease;
        MigrateButton.OnClickUIItem             += HandleClick;

        CancelButton.OnDownUIItem               += HandleDown;
        CancelButton.OnReleaseUIItem            += HandleRelease;
        CancelButton.OnClickUIItem              += HandleClick;

        // Rest height of the panel, e.g. a startY of 0 raises it to 850 and lowers it back to 0.
        startY = transform.localPosition.y;
    }

    private void HandleBack()
    {
        if (AnalyticsManager.instance != null)
            AnalyticsManager.instance.TagEvent("Canceled Migrate Account");

        PersistantUI.instance.LoadScene("Title");
    }

    private void Update()
    {
        if (TouchScreenKeyboard.visible)
            ShiftUI();
        else
            ReturnUI();

        UpdateEventSystem();

		foreach (var inputField in InputFields)
		{
			if (inputField.isFocused)
			{
                // Focusing any field restores the Migrate button, which clears a failure message
                // left by DisplayMigrateText and makes the button tappable again.
                ActivateMigrateButton();

				inputField.transform.Find ("Placeholder").GetComponent<Text>().enabled = false;
				inputField.transform.Find("Border").GetComponent<Image>().enabled = true;
			}
			else
			{
                // The placeholder shows only when the field is unfocused and empty, and the border
                // only while it is focused.
                if (string.IsNullOrEmpty(inputField.text))
					inputField.transform.Find ("Placeholder").GetComponent<Text>().enabled = true;
                else
                    inputField.transform.Find("Placeholder").GetComponent<Text>().enabled = false;

				inputField.transform.Find ("Border").GetComponent<Image>().enabled = false;
			}
		}
	}

    private void ShiftUI()
    {
        if (isKeyboard) return;
        isKeyboard = true;

        // Kills any half-finished opposite move first, so two tweens never fight over the panel's
        // Y.
        DOTween.Kill(this.transform);
        transform.DOLocalMoveY(startY + 850, 0.5f).SetEase(Ease.OutCubic);
    }

    private void ReturnUI()
    {
        if (!isKeyboard) return;
        isKeyboard = false;

        DOTween.Kill(this.transform);
        transform.DOLocalMoveY(startY, 0.5f).SetEase(Ease.InCubic);
    }

    private void HandleDown(tk2dUIItem item)
    {
        DOTween.Kill(item.transform);
        item.transform.localScale = Vector3.one * 0.9f;
    }
        
    private void HandleRelease(tk2dUIItem item)
    {   
        DOTween.Kill(item.transform);
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);

        // Release timeline: Fill-Black grows from 0 to 1 over 0–0.25 s, then snaps to zero.
        // Fill-Color grows from 0.125 s to 0.375 s, and its alpha fades from 1 to 0 between 0.25 s
        // and 0.5 s, after which its scale is zeroed.
        float     	duration        = 0.25f;

        // Clearing earlier tweens and zeroing the scales makes a quick second release restart the
        // effect from nothing.
        DOTween.Kill(item.transform.Find("Fill-Black"));
        DOTween.Kill(item.transform.Find("Fill-Color"));

        item.transform.Find("Fill-Black").localScale                    = Vector3.zero;
        item.transform.Find("Fill-Color").localScale                    = Vector3.zero;

        item.transform.Find("Fill-Black").DOScale(Vector3.one, duration).SetEase(Ease.OutCubic).OnComplete(() => { ResetScale(item.transform.Find("Fill-Black")); });
        item.transform.Find("Fill-Color").DOScale(Vector3.one, duration).SetEase(Ease.OutCubic).SetDelay(duration * 0.5f);

        tk2dSlicedSprite    sprite      = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();

        // The alpha tween drives a getter and setter and has no target, so killing the transform
        // misses it; it is tagged with the sprite's instance ID and killed by that ID here.
        DOTween.Kill(sprite.gameObject.GetInstanceID());
        sprite.color               		= new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1);

        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, duration).SetEase(Ease.OutCubic).SetDelay(duration).OnComplete(() => { ResetScale(item.transform.Find("Fill-Color")); }).SetId(sprite.gameObject.GetInstanceID());
    }

    private void ResetScale(Transform t)
    {
        t.localScale        = Vector3.zero;
    }

    /// <summary>
    /// The click sound plays for every item before the name decides the action.
    /// </summary>
    private void HandleClick(tk2dUIItem item)
    {
        CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All, 1f, 1f);

        switch (item.name)
        {
            case "MigrateButton":      HandleMigrate();                                        break;
            case "CancelButton":       HandleBack();                                           break;
        }
    } 

    /// <summary>
    /// Sets both input systems together; if only one were changed, UpdateEventSystem would copy
    /// tk2d's flag onto the event system on the next frame.
    /// </summary>
    private void DisableInput()
    {
        eventSystem.enabled = false;
        tk2dUIManager.Instance.InputEnabled = false;
    }

    private void EnableInput()
    {
        eventSystem.enabled = true;
        tk2dUIManager.Instance.InputEnabled = true;
    }

    private void UpdateEventSystem()
    {
        // Mirrors tk2d's input flag so that blocking tk2d input anywhere also blocks the uGUI
        // input fields.
        if (eventSystem.enabled != tk2dUIManager.Instance.InputEnabled)
            eventSystem.enabled = tk2dUIManager.Instance.InputEnabled;
    }

    //---------------------------------------------------------------------
    // Migrate
    //---------------------------------------------------------------------

    private void ResetMigrate()
    {
        MigrateInputName.text   = string.Empty;
        MigrateInputPass.text   = string.Empty;
        MigrateInputEmail.text  = string.Empty;

        ActivateMigrateButton();
    }

    private void DisplayMigrateText(string value)
    {
        // The collider is switched off so a status message cannot be tapped as if it were the
        // button.
        MigrateButton.GetComponent<Collider2D>().enabled                                    = false;

        Text    text                                                                        = MigrateButton.transform.Find("Text").GetComponent<Text>();
        Text    message                                                                     = MigrateButton.transform.Find("Message").GetComponent<Text>();
        Text    info                                                                        = MigrateButton.transform.Find("Info").GetComponent<Text>();

        text.enabled    = false;
        message.enabled = false;
        info.enabled    = true;

        info.text       = value;
    }

    private void ActivateMigrateButton()
    {
        MigrateButton.GetComponent<Collider2D>().enabled                                    = true;

        Text    text                                                                        = MigrateButton.transform.Find("Text").GetComponent<Text>();
        Text    message                                                                     = MigrateButton.transform.Find("Message").GetComponent<Text>();
        Text    info                                                                        = MigrateButton.transform.Find("Info").GetComponent<Text>();

        text.enabled    = true;
        message.enabled = true;
        info.enabled    = false;
    }

    void HandleMigrate()
    {
		// Locks the fields and both buttons for the duration of the request.
		MigrateState(false);
		DisplayMigrateText(CuriousLocalization.GetLocalizedString("login/migrating-account"));

		// NetworkManager drops these handlers when the request ends, and PersistantUI.LoadScene
		// when the screen is left, so each attempt holds one copy.
		NetworkManager.instance.OnMigrateSuccess += HandleMigrateSuccess;
		NetworkManager.instance.OnMigrateFailed += HandleMigrateFailed;

		// The coroutine runs on NetworkManager's object, so it belongs to that object rather than
		// to this screen.
		NetworkManager.instance.StartCoroutine(NetworkManager.instance.Migrate(MigrateInputName.text, MigrateInputPass.text, MigrateInputEmail.text));
    }

	void MigrateState (bool value)
    {
		MigrateInputName.enabled = value;
		MigrateInputPass.enabled = value;
		MigrateInputEmail.enabled = value;
        MigrateButton.GetComponent<Collider2D>().enabled = value;
        CancelButton.GetComponent<Collider2D>().enabled = value;
    }

    void HandleMigrateSuccess (JSONNode response)
    {
        // The form stays locked on success; the next step is the Title scene load after the
        // checkmark.
        DisplaySuccess();
    }

    void HandleMigrateFailed (string error)
    {
        // MigrateState(true) re-enables the Migrate collider, but DisplayMigrateText turns it off
        // again until a field is focused.
        MigrateState(true);
        // Looks up a localized message under "error-codes/" plus the error; if that comes back
        // null or empty, the raw error is shown instead.
        string result = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayMigrateText(!string.IsNullOrEmpty(result) ? result : error);
    }

    void DisplaySuccess ()
    {
        CuriousSound.instance.PlaySound("check-mark-plus", CuriousSoundSFX.All, 1f, 1f);

        // All three labels are hidden so only the checkmark shows on the button.
        MigrateButton.transform.Find("Text").GetComponent<Text>().enabled = false;
        MigrateButton.transform.Find("Message").GetComponent<Text>().enabled = false;
        MigrateButton.transform.Find("Info").GetComponent<Text>().enabled = false;

        DOTween.ToAlpha(() => MigrateCheckmark.Sprite.color, x => MigrateCheckmark.Sprite.color = x, 1, 0.25f).SetEase(Ease.OutCubic);

        MigrateCheckmark.gameObject.SetActive(true);
        MigrateCheckmark.PlayFromFrame(0);
        // Subscribed after playback starts; LoadTitle runs when the clip finishes.
        MigrateCheckmark.AnimationCompleted += LoadTitle;   
    }

    private void LoadTitle (tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
    {
        // Analytics is optional here, so the event is tagged only when a manager exists.
        if (AnalyticsManager.instance != null)
            AnalyticsManager.instance.TagEvent("Migrated Account");
        
        PersistantUI.instance.LoadScene("Title");
    }
}
