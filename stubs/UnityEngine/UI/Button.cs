// Stand-in for Unity's UnityEngine.UI.Button (not the engine): onClick listeners; the host presses it with Press().
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		// Host: a tap on the button; invokes onClick when it is interactable, enabled and active.
		public bool Press()
		{
			if (!interactable || !isActiveAndEnabled)
				return false;
			onClick.Invoke();
			return true;
		}
	}
}
