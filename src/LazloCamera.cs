/*
 * Every frame, shows a skip button over a fade while LazloController reports an animation playing,
 * and hides it otherwise. A press on the button shrinks it and marks skipping, and the release
 * calls SkipAnimation. A single instance lives across scene loads.
 */
using UnityEngine;
using DG.Tweening;

public class LazloCamera : MonoBehaviour
{
    public static LazloCamera instance;
    public tk2dSlicedSprite SkipFade;
    public BoxCollider2D SkipButton;

    bool isDown;
    Tweener fadeTween;
    Camera cam;
    bool isSkipping;
    /// <summary>
    /// Starts true so that the HideSkipButton call in Start runs the hide tween instead of
    /// returning early.
    /// </summary>
    bool isShowing = true;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // Any later copy destroys itself at once, so only the first instance survives scene
            // loads.
            DestroyImmediate(this.gameObject);
        }
    }
    void Start()
    {
        cam = GetComponent<Camera>();
        HideSkipButton();
    }

    void Update()
    {
        UpdateSkip();
    }

    private void ShowSkipButton()
    {
        if (isShowing) { return; }

        isShowing = true;

        // Killing the scale tween also discards a pending FinishHide from an earlier hide. Without
        // this, that callback would deactivate the button after it reappears.
        DOTween.Kill(SkipButton.transform);
        SkipButton.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetDelay(0.35f);
        SkipButton.gameObject.SetActive(true);

        fadeTween.Kill();
        fadeTween = DOTween.ToAlpha(() => SkipFade.color, x => SkipFade.color = x, 0.8f, 0.25f).SetEase(Ease.OutCubic).SetDelay(0.35f);
        SkipFade.gameObject.SetActive(true);       
    }

    private void HideSkipButton()
    {
        if (!isShowing) { return; }

        isShowing = false;

        DOTween.Kill(SkipButton.transform);
        SkipButton.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack).OnComplete(FinishHide);

        fadeTween.Kill();
        fadeTween = DOTween.ToAlpha(() => SkipFade.color, x => SkipFade.color = x, 0f, 0.25f).SetEase(Ease.OutCubic);
    }

    private void FinishHide()
    {
        SkipButton.gameObject.SetActive(false);
        SkipFade.gameObject.SetActive(false);
    }

    private void UpdateSkip()
    {
        if (LazloController.instance.GetIsAnimating())
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 touchPos = cam.ScreenToWorldPoint(Input.mousePosition);
                // A ray with zero direction works as a point test and returns every 2D collider
                // under the touch.
                RaycastHit2D[] hitAll = Physics2D.RaycastAll(touchPos, Vector3.zero);
                foreach (RaycastHit2D hit in hitAll)
                {
                    if (hit.collider == SkipButton)
                    {
                        isDown = true;
                        isSkipping = true;
                        DOTween.Kill(SkipButton.transform);
                        // Shrinking to 0.9 shows the button as pressed. On release it returns to
                        // full size with an overshooting ease.
                        SkipButton.transform.localScale = Vector3.one * 0.9f;
                    }
                }
            }

            // The release counts anywhere on screen, as long as the press began on the button.
            if (Input.GetMouseButtonUp(0) && isDown)
            {
                isDown = false;
                isSkipping = false;
                DOTween.Kill(SkipButton.transform);
                SkipButton.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack, 5);
                LazloController.instance.SkipAnimation();
                HideSkipButton();
            }
        }
        if (LazloController.instance.GetIsAnimating())
        {
            ShowSkipButton();
        }
        else
        {
            HideSkipButton();
            // An animation that ends while the button is held leaves no release to skip.
            isDown = false;
            isSkipping = false;
            
        }
    }

    public bool GetIsSkipping()
    {
        return isSkipping;
    }
}
