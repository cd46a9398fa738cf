// Stand-in for Unity's UnityEngine.UI.InputField (not the engine): holds its text; the host types by setting text, then calls EndEdit().
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		public string text = "";
		public SubmitEvent onEndEdit = new SubmitEvent();

		public bool isFocused
		{
			get { return EventSystems.EventSystem.current != null && EventSystems.EventSystem.current.currentSelectedGameObject == gameObject; }
		}

		// Host: the user finishes editing (keyboard closed or focus moved on).
		public void EndEdit()
		{
			EventSystems.EventSystem es = EventSystems.EventSystem.current;
			if (es != null && es.currentSelectedGameObject == gameObject)
				es.SetSelectedGameObject(null);
			onEndEdit.Invoke(text);
		}
	}
}
