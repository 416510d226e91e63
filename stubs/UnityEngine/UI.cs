// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// The UI: texts, images, buttons, toggles, an input field, scroll views and layout holders.
// Nothing is drawn or laid out; the components keep what the scripts set, and the host reads it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public int bottom;
		public RectOffset() { }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public float lineSpacing { get; set; } = 1f;
		/// <summary>Plain estimate: half a font size per character of the longest line.</summary>
		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in (text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
				return longest * fontSize * 0.5f;
			}
		}
		/// <summary>Plain estimate: one font size (times the line spacing) per line.</summary>
		public float preferredHeight { get { return (text ?? "").Split('\n').Length * fontSize * lineSpacing; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	/// <summary>A click (the host's `click`) invokes onClick when the button is active and interactable.</summary>
	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class ToggleGroup : UIBehaviour
	{
		[NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		ToggleGroup groupField;
		/// <summary>Toggles of a group: turning one on turns the others off.</summary>
		public ToggleGroup group
		{
			get { return groupField; }
			set
			{
				if (groupField != null) groupField.toggles.Remove(this);
				groupField = value;
				if (groupField != null && !groupField.toggles.Contains(this)) groupField.toggles.Add(this);
			}
		}
		bool isOnField;
		/// <summary>Setting a new value fires onValueChanged (turning on turns the other toggles of the group off first).</summary>
		public bool isOn
		{
			get { return isOnField; }
			set
			{
				if (groupField != null && !groupField.toggles.Contains(this)) groupField.toggles.Add(this);
				if (isOnField == value) return;
				if (!value && groupField != null && !groupField.toggles.Exists(t => t != this && t != null && t.isOnField)) return;
				isOnField = value;
				if (value && groupField != null)
					foreach (Toggle t in groupField.toggles.ToArray())
						if (t != this && t != null) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		/// <summary>0: no limit.</summary>
		public int characterLimit { get; set; }
		string textField = "";
		/// <summary>Setting the text cuts it to characterLimit.</summary>
		public string text
		{
			get { return textField; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				textField = v;
			}
		}
		/// <summary>What a player does (the host's `type`): types the text, then ends the edit.</summary>
		public void TypeAndSubmit(string value)
		{
			text = value;
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public bool vertical { get; set; } = true;
		public float verticalNormalizedPosition { get { return position; } set { position = Mathf.Clamp01(value); } }
		float position = 1f;
	}

	public class Mask : UIBehaviour
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		RectOffset paddingField = new RectOffset();
		public RectOffset padding { get { return paddingField; } set { paddingField = value ?? new RectOffset(); } }
	}

	public class VerticalLayoutGroup : LayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public int constraintCount { get; set; } = 2;
	}

	public class LayoutElement : UIBehaviour
	{
		public float minHeight { get; set; } = -1;
	}
}
