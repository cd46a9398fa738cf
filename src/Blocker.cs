/*
 * Toggles a grid block between raised and lowered when the player taps it. Taps are refused while
 * the level is ending, animating or moving, or while a painter, pusher or pather stands on the
 * block's cell. Blocks under the same parent whose seesawLink values start with the same digit
 * form a seesaw group: raising one lowers the others and vice versa. The ignoreSeesaw flag stops a
 * partner from bouncing the change back. Each accepted tap counts one move and plays a sound.
 */
using DG.Tweening;
using UnityEngine;

public class Blocker : MonoBehaviour {

	[HideInInspector]
	public bool isEnabled = false;

	[HideInInspector]
	public int seesawLink = 0;

	int x = 0;
	int y = 0;

	bool canRaise = false;
	bool canLower = false;

	float animTime = .5f;

	public void Setup(int _x, int _y, bool _canRaise = false, bool _canLower = false, int _seesawLink = 0, bool _isEnabled = true)
	{
		x = _x;
		y = _y;

		canRaise = _canRaise;
		canLower = _canLower;

		seesawLink = _seesawLink;

		isEnabled = _isEnabled;

        // A two-digit link makes the block start lowered at local Y .01, e.g. 21 starts down in
        // group 2 while 2 starts up; this matches the 1 or .01 heights LevelTransition uses for
        // seesaws.
        if (_seesawLink.ToString().Length == 2)
        {
            CuriousUtilities.SetLocalPosY(transform, .01f);
            isEnabled = false;
        }

        AdjustZFighting();

		if (_seesawLink != 0) {
			foreach (Transform a in transform) {
				// Only the child named Icon plus the group digit stays visible, e.g. link 21 shows
				// Icon2.
				if (a.name == "Icon" + _seesawLink.ToString () [0])
					a.gameObject.SetActive (true);
				else
					a.gameObject.SetActive (false);
			}
		}
	}

	void AdjustZFighting()
	{
		// A lowered block shrinks to 99% in x and z, and a raised one returns to full size; the
		// tween lasts animTime * .1 = .05 s.
		if (isEnabled)
			transform.DOScale (new Vector3 (1f, 1f, 1f), animTime * .1f).SetEase (Ease.OutCubic);
		else
			transform.DOScale (new Vector3 (.99f, 1f, .99f), animTime * .1f).SetEase(Ease.OutCubic);
	}

	private void OnEnable()
	{
		GetComponent<tk2dUIItem>().OnDownUIItem += HandleClick;
	}

	private void OnDisable()
	{
		GetComponent<tk2dUIItem>().OnDownUIItem -= HandleClick;
	}

	void HandleClick (tk2dUIItem clickedItem)
	{
		if (GenerateLevel.instance.GetEnding ()) return;

		if (BlopTube.instance.isAnimating || LevelTransition.instance.isAnimating)
			return;
		
		if (GenerateLevel.instance.isMoving)
			return;

		if (GenerateLevel.instance.isMovingBlock)
			return;

		foreach (Painter a in GenerateLevel.instance.Painters) {
			if (a.isDead)
				continue;
			if (a.x == x && a.y == y)
				return;

			// A seesaw tap also moves every linked block, so it is refused if a live painter
			// stands on any of those blocks too.
			if (seesawLink != 0) {
				foreach (Blocker b in transform.parent.GetComponentsInChildren<Blocker>()) {
					if (b == this)
						continue;
					if (b.seesawLink.ToString () [0] == seesawLink.ToString () [0]) {
						if (a.x == b.x && a.y == b.y)
							return;
					}
				}
			}
		}

		// Unlike painters, pushers and pathers are checked without regard to any isDead state.
		foreach (Pusher a in GenerateLevel.instance.Pushers) {

			if (a.x == x && a.y == y)
				return;

			if (seesawLink != 0) {
				foreach (Blocker b in transform.parent.GetComponentsInChildren<Blocker>()) {
					if (b == this)
						continue;
					if (b.seesawLink.ToString () [0] == seesawLink.ToString () [0]) {
						if (a.x == b.x && a.y == b.y)
							return;
					}
				}
			}
		}

		foreach (Pathers a in GenerateLevel.instance.Pathers) {

			if (a.x == x && a.y == y)
				return;

			if (seesawLink != 0) {
				foreach (Blocker b in transform.parent.GetComponentsInChildren<Blocker>()) {
					if (b == this)
						continue;
					if (b.seesawLink.ToString () [0] == seesawLink.ToString () [0]) {
						if (a.x == b.x && a.y == b.y)
							return;

					}
				}
			}
		}

		// The IsTweening check drops taps while the previous raise or lower is still playing.
		if (!DOTween.IsTweening (transform) && isEnabled && canLower) {

			PlaySound (1f);

			Lower ();

			GenerateLevel.instance.TotalMoves++;
			GenerateLevel.instance.Manager.UpdateMoves ();

		} else if (!DOTween.IsTweening (transform) && !isEnabled && canRaise) {

			PlaySound (1.1f);

			Raise ();

			GenerateLevel.instance.TotalMoves++;
			GenerateLevel.instance.Manager.UpdateMoves ();
		}
	}

	void PlaySound(float pitch)
	{
		if (seesawLink != 0) {
			// Seesaw pitch rises with the group digit: group 3 plays at 1 + .05 * 3 = 1.15.
			int link = int.Parse (seesawLink.ToString () [0].ToString ());

			CuriousSound.instance.PlaySound ("game-block-seesaw", CuriousSoundSFX.Game, 1f, 1f + .05f * link);
		} else {
			CuriousSound.instance.PlaySound ("game-block", CuriousSoundSFX.Game, 1f, pitch);
		}
	}

	public void Raise(bool ignoreSeesaw = false)
	{
		isEnabled = true;
		// The move is relative, so a block set at .01 ends at 1.0 after one raise.
		transform.DOLocalMove (Vector3.up * .99f, animTime).SetEase (Ease.OutCubic).SetRelative(true);

		ClearBlock ();

		// Partners are lowered with ignoreSeesaw set, so they don't raise this block back and
		// recurse.
		if (seesawLink != 0 && !ignoreSeesaw) {
			foreach (Blocker b in transform.parent.GetComponentsInChildren<Blocker>()) {
				if (b == this)
					continue;
				if (b.seesawLink.ToString () [0] == seesawLink.ToString () [0])
					b.Lower (true);
			}
		}

        AdjustZFighting();
    }

	public void Lower(bool ignoreSeesaw = false)
	{
		isEnabled = false;
		transform.DOLocalMove (Vector3.down * .99f, animTime).SetEase (Ease.OutCubic).SetRelative(true);

		ClearBlock ();

		if (seesawLink != 0 && !ignoreSeesaw) {
			foreach (Blocker b in transform.parent.GetComponentsInChildren<Blocker>()) {
				if (b == this)
					continue;
				if (b.seesawLink.ToString () [0] == seesawLink.ToString () [0])
					b.Raise (true);
			}
		}

        AdjustZFighting();
    }

	void ClearBlock()
	{
		// The icon fades only on a one-way block, which cannot be tapped back afterwards because
		// the opposite branch in HandleClick needs the other flag.
		if ((canRaise && !canLower) || (!canRaise && canLower)) {
			tk2dSprite sprite = transform.Find ("Icon").GetComponent<tk2dSprite> ();
			DOTween.ToAlpha (() => sprite.color, x => sprite.color = x, 0f, animTime).SetEase (Ease.OutCubic);
		}
	}
}
