// Stand-in for 2D Toolkit's tk2dUIItem (not the library): a touchable item whose events the host or a test raises with Press, Down and Release.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnDownUIItem;
	public event Action<tk2dUIItem> OnUpUIItem;
	public event Action<tk2dUIItem> OnClickUIItem;
	public event Action<tk2dUIItem> OnReleaseUIItem;

	[NonSerialized] bool isPressed;
	tk2dUIItem parentUIItem;

	public bool IsPressed
	{
		get { return isPressed; }
	}

	// The touch follows the pointer while the item is held.
	public tk2dUITouch Touch
	{
		get { return new tk2dUITouch { position = Input.mousePosition }; }
	}

	public void ManuallySetParent(tk2dUIItem parent)
	{
		parentUIItem = parent;
	}

	// Host/test input: a tap, down then up over the item.
	public void Press()
	{
		Down();
		Release();
	}

	// Host/test input: the touch goes down on the item (and on its parent item, as tk2d passes it up).
	public void Down()
	{
		if (Touchable())
		{
			PressDown();
		}
	}

	void PressDown()
	{
		if (isPressed)
		{
			return;
		}
		isPressed = true;
		if (OnDown != null) OnDown();
		if (OnDownUIItem != null) OnDownUIItem(this);
		if (parentUIItem != null)
		{
			parentUIItem.PressDown();
		}
	}

	// Host/test input: the touch comes up over the item: up and click, then release.
	public void Release()
	{
		if (!isPressed)
		{
			return;
		}
		isPressed = false;
		if (OnUp != null) OnUp();
		if (OnUpUIItem != null) OnUpUIItem(this);
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (OnRelease != null) OnRelease();
		if (OnReleaseUIItem != null) OnReleaseUIItem(this);
		if (parentUIItem != null)
		{
			parentUIItem.Release();
		}
	}

	// Input reaches an item that is active and enabled, whose colliders are on and not destroyed, while the UI manager takes input.
	bool Touchable()
	{
		if (!isActiveAndEnabled || !tk2dUIManager.Instance.InputEnabled || gameObject.destroyedTypes.Exists(t => typeof(Collider2D).IsAssignableFrom(t) || typeof(Collider).IsAssignableFrom(t)))
		{
			return false;
		}
		foreach (Collider2D c in GetComponents<Collider2D>())
		{
			if (!c.enabled) return false;
		}
		foreach (Collider c in GetComponents<Collider>())
		{
			if (!c.enabled) return false;
		}
		return true;
	}
}
