/*
 * Runs the sign-in screen. On start it picks one of three screens: all panels hidden when the save
 * is outdated, an automatic sign-in with the stored username and password, or the sign-in form.
 * Tapped tk2d items go through HandleClick, which slides panels with tweens and blocks input until
 * the outgoing panel finishes and is deactivated. Each network request follows one chain: lock the
 * form, show progress text on its button, subscribe to NetworkManager events and start the
 * coroutine. Success moves on to a cloud load or save and then DisplaySuccess, whose checkmark
 * animations load the Title scene when they finish; a failure unlocks the form and shows a
 * localized error.
 */
using System;
using SimpleJSON;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class LoginUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance. Start reaches Setup through it, and
    /// other code can reach public members such as AnimateLogin and LazloLogin through it.
    /// </summary>
    public static LoginUIManager instance;

    // References
    public EventSystem eventSystem;
    /// <summary>
    /// Update scans these fields every frame. Each field's name picks the action button that is
    /// reset when the field gains focus. Each field needs children named Placeholder and Border,
    /// because Update calls GetComponent on the results of both Find calls.
    /// </summary>
    public InputField[] InputFields;
    public tk2dUIItem LoginButton;
    public tk2dUIItem SignupButton;
    /// <summary>
    /// Slid to X -337.5 when the sign-in tab is chosen and to 337.5 for sign-up.
    /// </summary>
    public Transform LoginToggle;
    public Transform Title;

    /// <summary>
    /// Panels slide only along X. At 0 a panel is on screen; at -2048 or 2048 it is off to the left
    /// or right, and it is deactivated once it gets there.
    /// </summary>
    public Transform LoginPanel;
    public Transform CreatePanel;
    public Transform AutoLoginPanel;

    public Transform RecoverPanel;
    public Transform RecoverCodePanel;

    public Transform TopPanel;

    // Login Panel Variables
    public InputField LoginInputName;
    public InputField LoginInputPass;
    public tk2dUIItem SubmitButton;
    public Button GuestButton;
    public tk2dUIItem RecoverPasswordButton;
    public tk2dSpriteAnimator LoginCheckmark;

    // Create Panel Variables
    public InputField CreateInputName;
    public InputField CreateInputPass;
    public InputField CreateInputEmail;
    public tk2dUIItem CreateButton;
    public tk2dSpriteAnimator CreateCheckmark;

    // Recover Panel Variables
    public InputField RecoverInputEmail;
    public tk2dUIItem RecoverButton;
    public tk2dUIItem RecoverBackButton;

    // Recover Code Panel Variables
    public InputField RecoverInputCode;
    public InputField RecoverInputPass;
    public tk2dUIItem RecoverCodeButton;
    public tk2dUIItem RecoverCodeBackButton;
    public tk2dSpriteAnimator RecoverCodeCheckmark;
    /// <summary>
    /// Captured when a recovery code is requested, so the later reset sends the same address.
    /// ResetRecover clears RecoverInputEmail as the code panel slides in, so the field can't be
    /// read later.
    /// </summary>
    private string recoverEmail;

    // Auto Login Panel Variables
    public Text AutoLoginInformation;
    public tk2dSpriteAnimator AutoLoginCheckmark;

    // Local Variables
    private bool isKeyboard;
    /// <summary>
    /// Resting Y of this object, read in Setup. ShiftUI moves it to startY + 850, and ReturnUI
    /// tweens it back here.
    /// </summary>
    private float startY;
    /// <summary>
    /// Title's resting Y. Setup sets it to 950 - 100 = 850, the same 850 that AnimateLogin and
    /// LazloLogin move Title to, so the keyboard shift puts Title at 1700.
    /// </summary>
    private float titleY;

    private void Awake()
    {
        // Assigned in Awake, so it already points to this object when Start calls instance.Setup.
        instance = this;
    }

    /// <summary>
    /// Resets save state and the persistent UI, wires the button handlers, records resting
    /// positions and then picks the first screen. Handlers are added with += and none are removed
    /// in this class, so calling Setup a second time would make each click run its handler twice;
    /// Start is its only caller here.
    /// </summary>
    public void Setup()
    {
        // Setup save manager
        SaveManager.ResetGame();
        PersistantUI.instance.Reset();
        // The Android back button quits the application from this screen.
        PersistantUI.instance.OnAndroidBack += HandleBack;

        // Add listeners
        LoginButton.OnClickUIItem += HandleClick;
        SignupButton.OnClickUIItem += HandleClick;

        // GuestButton is a uGUI Button, so it uses onClick.AddListener instead of tk2d events. Its
        // click skips HandleClick, which is why HandleCreateGuest plays the click sound itself.
        GuestButton.onClick.AddListener(HandleCreateGuest);

        RecoverPasswordButton.OnClickUIItem += HandleClick;
        RecoverBackButton.OnClickUIItem += HandleClick;
        RecoverCodeBackButton.OnClickUIItem += HandleClick;

        // The four action buttons also get down and release handlers for the squash and fill
        // feedback. The navigation buttons get only clicks.
        SubmitButton.OnDownUIItem += HandleDown;
        SubmitButton.OnReleaseUIItem += HandleRelease;
        SubmitButton.OnClickUIItem += HandleClick;

        CreateButton.OnDownUIItem += HandleDown;
        CreateButton.OnReleaseUIItem += HandleRelease;
        CreateButton.OnClickUIItem += HandleClick;

        RecoverButton.OnDownUIItem += HandleDown;
        RecoverButton.OnReleaseUIItem += HandleRelease;
        RecoverButton.OnClickUIItem += HandleClick;

        RecoverCodeButton.OnDownUIItem += HandleDown;
        RecoverCodeButton.OnReleaseUIItem += HandleRelease;
        RecoverCodeButton.OnClickUIItem += HandleClick;

        // Save game objects starting position
        startY = transform.localPosition.y;
        titleY = 950f - 100f;

        // Check for autologin
        string lastUsername = PlayerPrefs.GetString("lastUsername");
        string lastPassword = NetworkManager.LoadPassword();
        // Outdated save: every panel is hidden. AnimateLogin still fades the status text and
        // tweens the title, top and login transforms, but those panels stay inactive.
        if (SaveManager.IsOutdated)
        {
            EnableBlank();
            AnimateLogin();
        }
        else if (!string.IsNullOrEmpty(lastUsername) && !string.IsNullOrEmpty(lastPassword))
        {
            EnableAutoLogin();
            AnimateAutoLogin();
            HandleAutoLogin(lastUsername, lastPassword);
        }
        else
        {
            EnableLogin();
            AnimateLogin();
        }
    }

    private void Start()
    {
        // Set logging in text
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/loading"));

        // The splash step is seen once; setup login
        SaveManager.DidSeeSplash = true;
        // This object's Awake has already run, so instance refers to this object.
        instance.Setup();
    }

    private void HandleBack()
    {
        Application.Quit();
    }

    private void AnimateAutoLogin()
    {
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/logging-in"));
    }

    /// <summary>
    /// Fades the auto-login status text to clear over 0.25 s and slides Title to Y 850 and the top
    /// and login panels to X 0 over 0.5 s. Tweens already running on those three transforms are
    /// killed first, so a half-finished slide can't fight the new one. The failure handlers call
    /// this after EnableLogin to bring the form back.
    /// </summary>
    public void AnimateLogin()
    {
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/loading"));

        // Show login
        DOTween.ToAlpha(
            () => AutoLoginInformation.color,
            x => AutoLoginInformation.color = x,
            0f,
            0.25f
        ).SetEase(Ease.OutCubic);

        // Show title
        DOTween.Kill(Title);
        DOTween.Kill(TopPanel);
        DOTween.Kill(LoginPanel);
        Title.DOLocalMoveY(850f, 0.5f).SetEase(Ease.OutCubic);
        TopPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
        LoginPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Puts the sign-in form straight into its final state with no tweens: status text fully
    /// transparent, Title already at Y 850, and the sign-in and top panels active.
    /// </summary>
    public void LazloLogin()
    {
        EnableLogin();
        AutoLoginInformation.color = AutoLoginInformation.color.SetAlpha(0f);
        Title.SetLocalPosY(850f);
    }

    /// <summary>
    /// Runs every frame: it follows the on-screen keyboard, keeps the event system in step with
    /// tk2d input, and restyles every input field by focus and content.
    /// </summary>
    private void Update(){
        // Shift UI for keyboard
        if(TouchScreenKeyboard.visible){
            ShiftUI();
        }else{
            ReturnUI();
        }

        UpdateEventSystem();

        foreach(InputField inputField in InputFields)
        {
            // A focused field resets its panel's action button, so progress or error text left on
            // the button gives way to the normal label once the user starts editing. Focus also
            // hides the placeholder and shows the border.
            if (inputField.isFocused) {
                // The name is tested for "Login" before "Recover", so a field whose name contains
                // both counts as a sign-in field.
                if (inputField.name.Contains("Login")) ActivateSubmitButton();
                else if (inputField.name.Contains("Recover")) {
                    // Both recovery buttons are reset because the email panel and the code panel
                    // share the "Recover" name test.
                    ActivateRecoverButton();
                    ActivateRecoverCodeButton();
                }
                else ActivateCreateButton();
                inputField.transform.Find("Placeholder").GetComponent<Text>().enabled = false;

                inputField.transform.Find("Border").GetComponent<Image>().enabled = true;
            }else{
                // Unfocused: the placeholder shows only while the field is empty, and the border
                // is always hidden.
                if(string.IsNullOrEmpty(inputField.text)){
                    inputField.transform.Find("Placeholder").GetComponent<Text>().enabled = true;
                }else{
                    inputField.transform.Find("Placeholder").GetComponent<Text>().enabled = false;
                }

                inputField.transform.Find("Border").GetComponent<Image>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Raises this object and the title by 850 over 0.5 s; for example, Title goes from 850 to
    /// 1700. Running tweens are killed first, so a ReturnUI that hasn't finished can't pull the UI
    /// back down.
    /// </summary>
    private void ShiftUI(){
        if(isKeyboard)
            return;

        // Set before tweening, so the next frames return early at the guard above.
        isKeyboard = true;
        DOTween.Kill(transform);
        DOTween.Kill(Title);

        transform.DOLocalMoveY(startY + 850f, 0.5f).SetEase(Ease.OutCubic);
        Title.DOLocalMoveY(titleY + 850f, 0.5f).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Mirrors ShiftUI. It eases back to startY and titleY with InCubic and clears isKeyboard, so a
    /// later keyboard can shift the UI again.
    /// </summary>
    private void ReturnUI()
    {
        if(!isKeyboard)
            return;

        isKeyboard = false;
        DOTween.Kill(transform);
        DOTween.Kill(Title);

        transform.DOLocalMoveY(startY, 0.5f).SetEase(Ease.InCubic);
        Title.DOLocalMoveY(titleY, 0.5f).SetEase(Ease.InCubic);
    }

    /// <summary>
    /// Squashes the pressed button to 90% at once. The kill stops a bounce left over from an
    /// earlier release from overriding the squash.
    /// </summary>
    private void HandleDown(tk2dUIItem item)
    {
        DOTween.Kill(item.transform);
        item.transform.localScale = Vector3.one * 0.9f;
    }

    /// <summary>
    /// Release brings the scale back to 1 with an OutBack bounce and plays two fill layers.
    /// Fill-Black grows from zero over 0.25 s and then snaps back to zero. Fill-Color starts 0.125
    /// s later and finishes growing at 0.375 s. Its sprite fades from opaque to clear between 0.25
    /// s and 0.5 s, and then its scale resets to zero.
    /// </summary>
    private void HandleRelease(tk2dUIItem item)
    {
        DOTween.Kill(item.transform);
        item.transform.DOScale(Vector3.one * 1f, 0.25f).SetEase(Ease.OutBack, 5f);

        float fillDuration = 0.25f;

        // Tweens on both fill children are killed and their scales zeroed, so rapid taps restart
        // the effect from the beginning.
        DOTween.Kill(item.transform.Find("Fill-Black"));
        DOTween.Kill(item.transform.Find("Fill-Color"));

        item.transform.Find("Fill-Black").localScale = Vector3.zero;
        item.transform.Find("Fill-Color").localScale = Vector3.zero;
        item.transform.Find("Fill-Black").DOScale(Vector3.one, fillDuration).SetEase(Ease.OutCubic).OnComplete(() => {
            ResetScale(item.transform.Find("Fill-Black"));
        });
        item.transform.Find("Fill-Color").DOScale(Vector3.one, fillDuration).SetEase(Ease.OutCubic).SetDelay(fillDuration * 0.5f);

        // Fade out
        var sprite = item.transform.Find("Fill-Color").GetComponent<tk2dSlicedSprite>();

        // The alpha tween isn't bound to any transform, so the transform kills above don't reach
        // it. It is tagged with the sprite object's instance id and killed by that id instead.
        DOTween.Kill(sprite.gameObject.GetInstanceID());
        // Alpha is set back to 1, so a restarted fade always begins from fully opaque.
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1);
        DOTween.ToAlpha(
            () => sprite.color,
            x => sprite.color = x,
            0f,
            fillDuration
        )
        .SetEase(Ease.OutCubic)
        .SetDelay(fillDuration).OnComplete(() => {
            ResetScale(item.transform.Find("Fill-Color"));
        })
        .SetId(sprite.gameObject.GetInstanceID());
    }

    /// <summary>
    /// Used as a tween completion callback to hide a fill layer again once its animation has run.
    /// </summary>
    private void ResetScale(Transform t)
    {
        t.localScale = Vector3.zero;
    }

    /// <summary>
    /// Dispatches on the tk2d item's GameObject name, so renaming a button in the scene disconnects
    /// it without any error. Navigation cases clear the form being left, block all input and slide
    /// panels over 0.5 s. The outgoing panel's completion callback, DisableComplete, turns input
    /// back on.
    /// </summary>
    private void HandleClick(tk2dUIItem item)
    {
        switch (item.name) {
            // Sign-in tab: the toggle moves to -337.5, the login panel slides in to 0 and the
            // create panel slides out to 2048.
            case "LoginButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                ResetCreate();
                DisableInput();
                DOTween.Kill(LoginToggle);
                LoginToggle.DOLocalMoveX(-337.5f, 0.5f).SetEase(Ease.OutCubic);
                DOTween.Kill(LoginPanel);
                LoginPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
                LoginPanel.gameObject.SetActive(true);
                DOTween.Kill(CreatePanel);
                CreatePanel.DOLocalMoveX(2048f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
                    DisableComplete(CreatePanel.gameObject);
                });
                // Both panels are kept active while they slide, so the outgoing one stays visible
                // until its tween completes and DisableComplete turns it off.
                CreatePanel.gameObject.SetActive(true);
                break;
            // Sign-up tab, the mirror of sign-in: the toggle moves to 337.5, the login panel
            // leaves to -2048 and the create panel slides in to 0.
            case "SignupButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                ResetLogin();
                DisableInput();
                DOTween.Kill(LoginToggle);
                LoginToggle.DOLocalMoveX(337.5f, 0.5f).SetEase(Ease.OutCubic);
                DOTween.Kill(LoginPanel);
                LoginPanel.DOLocalMoveX(-2048f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
                    DisableComplete(LoginPanel.gameObject);
                });
                LoginPanel.gameObject.SetActive(true);
                DOTween.Kill(CreatePanel);
                CreatePanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
                CreatePanel.gameObject.SetActive(true);
                break;

            // Recovery: the top and login panels both leave to the left while the recovery panel
            // enters. Both outgoing tweens end with DisableComplete, so input comes back when the
            // first of the two finishes.
            case "RecoverPasswordButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                ResetLogin();
                ResetCreate();
                DisableInput();
                DOTween.Kill(TopPanel);
                TopPanel.DOLocalMoveX(-2048f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
                    DisableComplete(TopPanel.gameObject);
                });
                TopPanel.gameObject.SetActive(true);
                DOTween.Kill(LoginPanel);
                LoginPanel.DOLocalMoveX(-2048f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
                    DisableComplete(LoginPanel.gameObject);
                });
                LoginPanel.gameObject.SetActive(true);
                DOTween.Kill(RecoverPanel);
                RecoverPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
                RecoverPanel.gameObject.SetActive(true);
                break;
            // Back from recovery undoes the move above: the top and login panels return to 0 and
            // the recovery panel leaves to the right.
            case "RecoverBackButton":
                CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All);
                ResetRecover();
                DisableInput();
                DOTween.Kill(TopPanel);
                TopPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
                TopPanel.gameObject.SetActive(true);
                DOTween.Kill(LoginPanel);
                LoginPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
                LoginPanel.gameObject.SetActive(true);
                DOTween.Kill(RecoverPanel);
                RecoverPanel.DOLocalMoveX(2048f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
                    DisableComplete(RecoverPanel.gameObject);
                });
                RecoverPanel.gameObject.SetActive(true);
                break;
            // Back from the code panel returns to the email panel, not to the sign-in form.
            case "RecoverCodeBackButton":
                CuriousSound.instance.PlaySound("click-2", CuriousSoundSFX.All);
                ResetRecoverCode();
                DisableInput();
                DOTween.Kill(RecoverPanel);
                RecoverPanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
                RecoverPanel.gameObject.SetActive(true);
                DOTween.Kill(RecoverCodePanel);
                RecoverCodePanel.DOLocalMoveX(2048f, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
                    DisableComplete(RecoverCodePanel.gameObject);
                });
                RecoverCodePanel.gameObject.SetActive(true);
                break;


            // Action buttons only play the sound and start the request. Each Handle method locks
            // its own form.
            case "SubmitButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                HandleLogin();
                break;
            case "CreateButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                HandleCreate();
                break;
            case "RecoverButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                HandleRecover();
                break;
            case "RecoverCodeButton":
                CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
                HandleRecoverCode();
                break;
        }
    }

    /// <summary>
    /// Completion callback for a panel slide. It turns both input systems back on and deactivates
    /// the panel that left.
    /// </summary>
    private void DisableComplete(GameObject obj)
    {
        EnableInput();
        obj.SetActive(false);
    }

    /// <summary>
    /// Turns off both the uGUI event system and tk2d input during a panel slide, so a tap can't
    /// start a second slide halfway through.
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

    /// <summary>
    /// Copies tk2d's input flag onto the event system every frame, so tk2d input is the single
    /// switch. A change to it from anywhere reaches uGUI within one frame.
    /// </summary>
    private void UpdateEventSystem()
    {
        if (eventSystem.enabled != tk2dUIManager.Instance.InputEnabled)
        {
            eventSystem.enabled = tk2dUIManager.Instance.InputEnabled;
        }
    }

    /// <summary>
    /// Clears the fields and restores the action button's label. This removes any progress or error
    /// text and turns the button's collider back on.
    /// </summary>
    private void ResetLogin()
    {
        LoginInputName.text = string.Empty;
        LoginInputPass.text = string.Empty;
        ActivateSubmitButton();
    }

    private void ResetCreate()
    {
        CreateInputName.text = string.Empty;
        CreateInputPass.text = string.Empty;
        CreateInputEmail.text = string.Empty;
        ActivateCreateButton();
    }

    private void ResetRecover()
    {
        RecoverInputEmail.text = string.Empty;
        ActivateRecoverButton();
    }

    private void ResetRecoverCode()
    {
        RecoverInputCode.text = string.Empty;
        RecoverInputPass.text = string.Empty;
        ActivateRecoverCodeButton();
    }

    /// <summary>
    /// Hides all six panels at once with no animation. The Enable methods below follow the same
    /// six-panel pattern, each turning on one panel, plus TopPanel for sign-in.
    /// </summary>
    public void EnableBlank()
    {
        AutoLoginPanel.gameObject.SetActive(false);
        LoginPanel.gameObject.SetActive(false);
        CreatePanel.gameObject.SetActive(false);
        TopPanel.gameObject.SetActive(false);
        RecoverPanel.gameObject.SetActive(false);
        RecoverCodePanel.gameObject.SetActive(false);
    }

    private void EnableAutoLogin()
    {
        AutoLoginPanel.gameObject.SetActive(true);
        LoginPanel.gameObject.SetActive(false);
        CreatePanel.gameObject.SetActive(false);
        TopPanel.gameObject.SetActive(false);
        RecoverPanel.gameObject.SetActive(false);
        RecoverCodePanel.gameObject.SetActive(false);
    }

    private void EnableLogin()
    {
        AutoLoginPanel.gameObject.SetActive(false);
        LoginPanel.gameObject.SetActive(true);
        CreatePanel.gameObject.SetActive(false);
        TopPanel.gameObject.SetActive(true);
        RecoverPanel.gameObject.SetActive(false);
        RecoverCodePanel.gameObject.SetActive(false);
    }

    private void EnableRecover()
    {
        AutoLoginPanel.gameObject.SetActive(false);
        LoginPanel.gameObject.SetActive(false);
        CreatePanel.gameObject.SetActive(false);
        TopPanel.gameObject.SetActive(false);
        RecoverPanel.gameObject.SetActive(true);
        RecoverCodePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// The reset failure paths call this so that only the code panel is showing when the error
    /// appears.
    /// </summary>
    private void EnableRecoverCode()
    {
        AutoLoginPanel.gameObject.SetActive(false);
        LoginPanel.gameObject.SetActive(false);
        CreatePanel.gameObject.SetActive(false);
        TopPanel.gameObject.SetActive(false);
        RecoverPanel.gameObject.SetActive(false);
        RecoverCodePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the text upper-cased. A null value would throw, because ToUpper is called on it.
    /// </summary>
    private void DisplayAutoLoginText(string value)
    {
        AutoLoginInformation.text = value.ToUpper();
    }

    /// <summary>
    /// Swaps the Submit button's label for its Info text and turns off its collider, so the button
    /// shows progress or an error and can't be tapped. Update undoes this through
    /// ActivateSubmitButton when a sign-in field gains focus.
    /// </summary>
    private void DisplayLoginText(string value)
    {
        SubmitButton.GetComponent<Collider2D>().enabled = false;
        Text label = SubmitButton.transform.Find("Text").GetComponent<Text>();
        Text info = SubmitButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = false;
        info.enabled = true;
        info.text = value;
    }

    /// <summary>
    /// Same swap as DisplayLoginText, applied to the create button.
    /// </summary>
    private void DisplayCreateText(string value)
    {
        CreateButton.GetComponent<Collider2D>().enabled = false;
        Text label = CreateButton.transform.Find("Text").GetComponent<Text>();
        Text info = CreateButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = false;
        info.enabled = true;
        info.text = value;
    }

    /// <summary>
    /// Same swap, applied to the button that requests a recovery code.
    /// </summary>
    private void DisplayRecoverText(string value)
    {
        RecoverButton.GetComponent<Collider2D>().enabled = false;
        Text label = RecoverButton.transform.Find("Text").GetComponent<Text>();
        Text info = RecoverButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = false;
        info.enabled = true;
        info.text = value;
    }

    /// <summary>
    /// Same swap, applied to the button that submits the code and new password.
    /// </summary>
    private void DisplayRecoverCodeText(string value)
    {
        RecoverCodeButton.GetComponent<Collider2D>().enabled = false;
        Text label = RecoverCodeButton.transform.Find("Text").GetComponent<Text>();
        Text info = RecoverCodeButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = false;
        info.enabled = true;
        info.text = value;
    }

    /// <summary>
    /// Reverses DisplayLoginText: collider on, label shown, Info hidden. The Info text is left as
    /// it was, ready to be overwritten next time.
    /// </summary>
    private void ActivateSubmitButton()
    {
        SubmitButton.GetComponent<Collider2D>().enabled = true;
        Text label = SubmitButton.transform.Find("Text").GetComponent<Text>();
        Text info = SubmitButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = true;
        info.enabled = false;
    }

    private void ActivateCreateButton()
    {
        CreateButton.GetComponent<Collider2D>().enabled = true;
        Text label = CreateButton.transform.Find("Text").GetComponent<Text>();
        Text info = CreateButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = true;
        info.enabled = false;
    }

    private void ActivateRecoverButton()
    {
        RecoverButton.GetComponent<Collider2D>().enabled = true;
        Text label = RecoverButton.transform.Find("Text").GetComponent<Text>();
        Text info = RecoverButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = true;
        info.enabled = false;
    }

    private void ActivateRecoverCodeButton()
    {
        RecoverCodeButton.GetComponent<Collider2D>().enabled = true;
        Text label = RecoverCodeButton.transform.Find("Text").GetComponent<Text>();
        Text info = RecoverCodeButton.transform.Find("Info").GetComponent<Text>();
        label.enabled = true;
        info.enabled = false;
    }

    /// <summary>
    /// Sends the same request as HandleLogin, using the stored credentials. The progress text goes
    /// to both the auto-login panel and the Submit button, so either screen can show it.
    /// </summary>
    private void HandleAutoLogin(string lastUsername, string lastPassword)
    {
        LoginState(false);
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/logging-in"));
        DisplayLoginText(CuriousLocalization.GetLocalizedString("login/logging-in"));

        // Handlers are subscribed before the coroutine starts. StartCoroutine runs the coroutine
        // up to its first yield straight away, so an early result is still caught.
        NetworkManager.instance.OnLoginSuccess += HandleLoginSuccess;
        NetworkManager.instance.OnLoginFailed += HandleLoginFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.Login(lastUsername, lastPassword));
    }

    /// <summary>
    /// Locks the sign-in form and sends the typed name and password. Nothing is checked here, so
    /// empty fields are sent as empty strings.
    /// </summary>
    private void HandleLogin()
    {
        LoginState(false);
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/logging-in"));
        DisplayLoginText(CuriousLocalization.GetLocalizedString("login/logging-in"));

        NetworkManager.instance.OnLoginSuccess += HandleLoginSuccess;
        NetworkManager.instance.OnLoginFailed += HandleLoginFailed;
        NetworkManager.instance.StartCoroutine(
            NetworkManager.instance.Login(
                LoginInputName.text,
                LoginInputPass.text
            )
        );
    }

    /// <summary>
    /// Creates a guest account and then uploads the local game. On success it joins the sign-in
    /// cloud-save handlers, so it ends in DisplaySuccess with isCreating false.
    /// </summary>
    private void HandleCreateGuest()
    {
        CuriousSound.instance.PlaySound("click-1", CuriousSoundSFX.All);
        LoginState(false);
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/creating-guest-account"));
        DisplayLoginText(CuriousLocalization.GetLocalizedString("login/creating-guest-account"));

        NetworkManager.instance.OnCreateGuestSuccess += HandleCreateGuestSuccess;
        NetworkManager.instance.OnCreateGuestFailed += HandleCreateGuestFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.CreateGuest());
    }

    /// <summary>
    /// Subscribes to NetworkManager's cloud-save events and then calls SaveManager.SaveGame. It
    /// reuses the sign-in cloud-save handlers, so a failure brings back the sign-in form.
    /// </summary>
    private void HandleCreateGuestSuccess(JSONNode response)
    {
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));
        DisplayLoginText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));

        NetworkManager.instance.OnCloudSaveSuccess += HandleLoginCloudSaveSuccess;
        NetworkManager.instance.OnCloudSaveFailed += HandleLoginCloudSaveFailed;
        SaveManager.SaveGame();
    }

    /// <summary>
    /// Brings back the sign-in form and shows the error on Submit. It looks up "error-codes/" +
    /// error; if that lookup comes back null or empty, the raw error text is shown as received.
    /// </summary>
    private void HandleCreateGuestFailed(string error)
    {
        EnableLogin();
        AnimateLogin();
        LoginState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayLoginText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// Locks the create form, including the two tab toggles, and sends name, password and email in
    /// that order.
    /// </summary>
    private void HandleCreate()
    {
        CreateState(false);
        DisplayCreateText(CuriousLocalization.GetLocalizedString("login/creating-account"));

        NetworkManager.instance.OnCreateSuccess += HandleCreateSuccess;
        NetworkManager.instance.OnCreateFailed += HandleCreateFailed;
        NetworkManager.instance.StartCoroutine(
            NetworkManager.instance.Create(
                CreateInputName.text,
                CreateInputPass.text,
                CreateInputEmail.text
            )
        );
    }

    private void HandleRecover()
    {
        RecoverState(false);
        DisplayRecoverText(CuriousLocalization.GetLocalizedString("login/sending-code"));

        // Copied before the request, so the code step keeps the address even after the email field
        // is cleared.
        recoverEmail = RecoverInputEmail.text;

        NetworkManager.instance.OnRecoverSuccess += HandleRecoverSuccess;
        NetworkManager.instance.OnRecoverFailed += HandleRecoverFailed;
        NetworkManager.instance.StartCoroutine(
            NetworkManager.instance.Recover(
                RecoverInputEmail.text
            )
        );
    }

    /// <summary>
    /// Locks the code panel and calls Reset with the saved email, then the new password, then the
    /// code, in that order.
    /// </summary>
    private void HandleRecoverCode()
    {
        RecoverCodeState(false);
        DisplayRecoverCodeText(CuriousLocalization.GetLocalizedString("login/reset-password"));

        NetworkManager.instance.OnResetSuccess += HandleResetSuccess;
        NetworkManager.instance.OnResetFailed += HandleResetFailed;
        NetworkManager.instance.StartCoroutine(
            NetworkManager.instance.Reset(
                recoverEmail,
                RecoverInputPass.text,
                RecoverInputCode.text
            )
        );
    }

    /// <summary>
    /// Also turns off the sign-in and sign-up tab colliders, so the user can't switch panels while
    /// a create request is pending.
    /// </summary>
    private void CreateState(bool value)
    {
        CreateInputName.enabled = value;
        CreateInputPass.enabled = value;
        CreateInputEmail.enabled = value;
        LoginButton.GetComponent<Collider2D>().enabled = value;
        SignupButton.GetComponent<Collider2D>().enabled = value;
        CreateButton.GetComponent<Collider2D>().enabled = value;
    }

    /// <summary>
    /// Covers every control on the sign-in panel, including the tabs, the guest button and the
    /// recovery link, so nothing else can start during a request.
    /// </summary>
    private void LoginState(bool value)
    {
        LoginInputName.enabled = value;
        LoginInputPass.enabled = value;
        LoginButton.GetComponent<Collider2D>().enabled = value;
        SignupButton.GetComponent<Collider2D>().enabled = value;
        SubmitButton.GetComponent<Collider2D>().enabled = value;
        GuestButton.interactable = value;
        RecoverPasswordButton.GetComponent<Collider2D>().enabled = value;
    }

    /// <summary>
    /// The back button is locked too, so the panel can't slide away while the code request is
    /// pending.
    /// </summary>
    private void RecoverState(bool value)
    {
        RecoverInputEmail.enabled = value;
        RecoverButton.GetComponent<Collider2D>().enabled = value;
        RecoverBackButton.GetComponent<Collider2D>().enabled = value;
    }

    /// <summary>
    /// Locks both code fields and both buttons on the code panel while a reset is pending.
    /// </summary>
    private void RecoverCodeState(bool value)
    {
        RecoverInputCode.enabled = value;
        RecoverInputPass.enabled = value;
        RecoverCodeButton.GetComponent<Collider2D>().enabled = value;
        RecoverCodeBackButton.GetComponent<Collider2D>().enabled = value;
    }

    /// <summary>
    /// Once the account exists, the local game is uploaded. Success there calls
    /// DisplaySuccess(true), the one path that sets DidLazloWelcome to true.
    /// </summary>
    private void HandleCreateSuccess(JSONNode response)
    {
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));
        DisplayCreateText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));
        NetworkManager.instance.OnCloudSaveSuccess += HandleCreateCloudSaveSuccess;
        NetworkManager.instance.OnCloudSaveFailed += HandleCreateCloudSaveFailed;
        SaveManager.SaveGame();
    }

    /// <summary>
    /// Only the create form is unlocked; the panel stays where it is and the error shows on the
    /// create button.
    /// </summary>
    private void HandleCreateFailed(string error)
    {
        CreateState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayCreateText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    private void HandleCreateCloudSaveSuccess(JSONNode response)
    {
        DisplaySuccess(true);
    }

    /// <summary>
    /// The account already exists at this point, but the form is unlocked and the cloud-save error
    /// shown the same way as a create failure.
    /// </summary>
    private void HandleCreateCloudSaveFailed(string error)
    {
        CreateState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayCreateText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// Shows the code-sent message. After a 2 s delay the email panel leaves to the left and the
    /// code panel slides in; its OnStart clears the email field as the slide begins, while
    /// recoverEmail keeps the address. Input stays blocked until the email panel's slide completes
    /// at 2.5 s.
    /// </summary>
    private void HandleRecoverSuccess(JSONNode response)
    {
        RecoverState(true);
        DisplayRecoverText(CuriousLocalization.GetLocalizedString("login/email-code"));

        DisableInput();
        DOTween.Kill(RecoverPanel);
        RecoverPanel.DOLocalMoveX(-2048f, 0.5f).SetEase(Ease.OutCubic).SetDelay(2).OnComplete(() => {
            DisableComplete(RecoverPanel.gameObject);
        });
        RecoverPanel.gameObject.SetActive(true);
        DOTween.Kill(RecoverCodePanel);
        RecoverCodePanel.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic).SetDelay(2).OnStart(() => {
            ResetRecover();
        });
        RecoverCodePanel.gameObject.SetActive(true);
    }

    private void HandleRecoverFailed(string error)
    {
        RecoverState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayRecoverText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// After the password reset succeeds, the cloud save is loaded with the same response handling
    /// as sign-in.
    /// </summary>
    private void HandleResetSuccess(JSONNode response)
    {
        DisplayRecoverCodeText(CuriousLocalization.GetLocalizedString("login/loading"));

        NetworkManager.instance.OnCloudLoadSuccess += HandleResetCloudLoadSuccess;
        NetworkManager.instance.OnCloudLoadFailed += HandleResetCloudLoadFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.CloudLoad());
    }

    /// <summary>
    /// Unlocks the code panel and shows the localized error, or the raw error text when no
    /// localization is found.
    /// </summary>
    private void HandleResetFailed(string error)
    {
        RecoverCodeState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayRecoverCodeText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// Replaces local save data with the cloud copy. savedata goes to LoadGame, then level, xp and
    /// the two currencies are read as ints, and achievements are refreshed before the success
    /// animation.
    /// </summary>
    private void HandleResetCloudLoadSuccess(JSONNode response)
    {
        SaveManager.LoadGame(response["savedata"]);
        SaveManager.Level = response["level"].AsInt;
        SaveManager.XP = response["xp"].AsInt;
        SaveManager.Drops = response["currency_drops"].AsInt;
        SaveManager.Keys = response["currency_keys"].AsInt;
		SaveManager.UpdateProfileAchievements();
        DisplaySuccess();
    }

    private void HandleResetCloudLoadFailed(string error)
    {
        // The substring "Cloud data not found" is taken to mean the account has no cloud save yet,
        // so the local game is uploaded instead. Any other error brings back the code panel.
        if (error.Contains("Cloud data not found"))
        {
            DisplayRecoverCodeText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));
            NetworkManager.instance.OnCloudSaveSuccess += HandleResetCloudSaveSuccess;
            NetworkManager.instance.OnCloudSaveFailed += HandleResetCloudSaveFailed;
            SaveManager.SaveGame();
        }
        else
        {
            EnableRecoverCode();
            RecoverCodeState(true);
            string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
            DisplayRecoverCodeText(string.IsNullOrEmpty(newError) ? error : newError);
        }
    }

    private void HandleResetCloudSaveSuccess(JSONNode response)
    {
        DisplaySuccess();
    }

    /// <summary>
    /// Upload failure after a reset: only the code panel is shown and unlocked, so the user can try
    /// the code step again.
    /// </summary>
    private void HandleResetCloudSaveFailed(string error)
    {
        EnableRecoverCode();
        RecoverCodeState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayRecoverCodeText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// A successful login loads the cloud save next; the screen completes only after that load, or
    /// after a first-time save.
    /// </summary>
    private void HandleLoginSuccess(JSONNode response)
    {
        DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/loading"));
        DisplayLoginText(CuriousLocalization.GetLocalizedString("login/loading"));

        NetworkManager.instance.OnCloudLoadSuccess += HandleLoginCloudLoadSuccess;
        NetworkManager.instance.OnCloudLoadFailed += HandleLoginCloudLoadFailed;
        NetworkManager.instance.StartCoroutine(NetworkManager.instance.CloudLoad());
    }

    /// <summary>
    /// EnableLogin brings the sign-in panels back, which is needed when the attempt came from the
    /// auto-login panel. AnimateLogin slides them into place, then the form is unlocked and the
    /// error shown on Submit.
    /// </summary>
    private void HandleLoginFailed(string error)
    {
        EnableLogin();
        AnimateLogin();
        LoginState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayLoginText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// Same load sequence as the reset path: apply the cloud save data and counters, then refresh
    /// achievements before showing success.
    /// </summary>
    private void HandleLoginCloudLoadSuccess(JSONNode response)
    {
        SaveManager.LoadGame(response["savedata"]);
        SaveManager.Level = response["level"].AsInt;
        SaveManager.XP = response["xp"].AsInt;
        SaveManager.Drops = response["currency_drops"].AsInt;
        SaveManager.Keys = response["currency_keys"].AsInt;
		SaveManager.UpdateProfileAchievements();
        DisplaySuccess();
    }

    private void HandleLoginCloudLoadFailed(string error)
    {
        // A missing cloud save is not an error here. The local game is uploaded as the first cloud
        // save, and success goes to DisplaySuccess.
        if (error.Contains("Cloud data not found"))
        {
            DisplayAutoLoginText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));
            DisplayLoginText(CuriousLocalization.GetLocalizedString("login/cloud-save-new"));
            NetworkManager.instance.OnCloudSaveSuccess += HandleLoginCloudSaveSuccess;
            NetworkManager.instance.OnCloudSaveFailed += HandleLoginCloudSaveFailed;
            SaveManager.SaveGame();
        }
        else
        {
            EnableLogin();
            AnimateLogin();
            LoginState(true);
            string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
            DisplayLoginText(string.IsNullOrEmpty(newError) ? error : newError);
        }
    }

    private void HandleLoginCloudSaveSuccess(JSONNode response)
    {
        DisplaySuccess();
    }

    /// <summary>
    /// The upload failed after sign-in worked. The form comes back unlocked with the error, the
    /// same as a failed login.
    /// </summary>
    private void HandleLoginCloudSaveFailed(string error)
    {
        EnableLogin();
        AnimateLogin();
        LoginState(true);
        string newError = CuriousLocalization.GetLocalizedString("error-codes/" + error);
        DisplayLoginText(string.IsNullOrEmpty(newError) ? error : newError);
    }

    /// <summary>
    /// Plays all four checkmarks at once, whatever panel is showing. Each fades in over 0.25 s,
    /// starts from frame 0 and has LoadTitle attached to its completion. DidLazloWelcome takes
    /// isCreating, so it is true only after a new account's first upload.
    /// </summary>
    private void DisplaySuccess(bool isCreating = false)
    {
        SaveManager.DidLazloWelcome = isCreating;

        CuriousSound.instance.PlaySound("check-mark-plus", CuriousSoundSFX.All);
        // The status text object is turned off rather than faded, so the auto-login checkmark
        // stands alone.
        AutoLoginInformation.gameObject.SetActive(false);
        DOTween.ToAlpha(
            () => AutoLoginCheckmark.Sprite.color,
            x => AutoLoginCheckmark.Sprite.color = x,
            1f,
            0.25f
        ).SetEase(Ease.OutCubic);
        AutoLoginCheckmark.gameObject.SetActive(true);

        // Both labels on each action button are hidden, so its checkmark takes the button's place.
        SubmitButton.transform.Find("Text").GetComponent<Text>().enabled = false;
        SubmitButton.transform.Find("Info").GetComponent<Text>().enabled = false;
        DOTween.ToAlpha(
            () => LoginCheckmark.Sprite.color,
            x => LoginCheckmark.Sprite.color = x,
            1f,
            0.25f
        ).SetEase(Ease.OutCubic);
        LoginCheckmark.gameObject.SetActive(true);

        CreateButton.transform.Find("Text").GetComponent<Text>().enabled = false;
        CreateButton.transform.Find("Info").GetComponent<Text>().enabled = false;
        DOTween.ToAlpha(
            () => CreateCheckmark.Sprite.color,
            x => CreateCheckmark.Sprite.color = x,
            1f,
            0.25f
        ).SetEase(Ease.OutCubic);
        CreateCheckmark.gameObject.SetActive(true);

        RecoverCodeButton.transform.Find("Text").GetComponent<Text>().enabled = false;
        RecoverCodeButton.transform.Find("Info").GetComponent<Text>().enabled = false;
        DOTween.ToAlpha(
            () => RecoverCodeCheckmark.Sprite.color,
            x => RecoverCodeCheckmark.Sprite.color = x,
            1f,
            0.25f
        ).SetEase(Ease.OutCubic);
        RecoverCodeCheckmark.gameObject.SetActive(true);

        AutoLoginCheckmark.PlayFromFrame(0);
        LoginCheckmark.PlayFromFrame(0);
        CreateCheckmark.PlayFromFrame(0);
        RecoverCodeCheckmark.PlayFromFrame(0);
        // Each of the four animators raises AnimationCompleted on its own, and LoadTitle is
        // attached to every one of them.
        AutoLoginCheckmark.AnimationCompleted += LoadTitle;
        LoginCheckmark.AnimationCompleted += LoadTitle;
        CreateCheckmark.AnimationCompleted += LoadTitle;
        RecoverCodeCheckmark.AnimationCompleted += LoadTitle;
    }

    /// <summary>
    /// Runs when a checkmark animation completes. It records an analytics event when the analytics
    /// object exists, refreshes the persistent top bar from SaveManager, tints the scene again, and
    /// asks PersistantUI to load the Title scene.
    /// </summary>
    private void LoadTitle(tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
    {
        if (AnalyticsManager.instance != null)
        {
            AnalyticsManager.instance.TagEvent("Logged In");
		}

        // Update top bar
        PersistantUI.instance.UpdateDrops();
        PersistantUI.instance.UpdateKeys();
        PersistantUI.instance.UpdateLevel();

        // FindObjectsOfType returns only active objects, so any TintObject that is inactive right
        // now isn't tinted again here.
        foreach (var ti in GameObject.FindObjectsOfType<TintObject>())
        {
            ti.Tint();
		}

        // Load title screen
        PersistantUI.instance.LoadScene("Title");
	}
}
