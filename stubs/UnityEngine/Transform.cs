// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
// Transform and RectTransform: the hierarchy and plain position/rotation/scale maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] internal Transform parentField;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		[NonSerialized] internal Vector3 localPositionField = Vector3.zero;
		[NonSerialized] internal Quaternion localRotationField = Quaternion.identity;
		[NonSerialized] internal Vector3 localScaleField = Vector3.one;

		internal Transform() { }

		internal virtual void CopyPlaceFrom(Transform o)
		{
			localPositionField = o.localPositionField;
			localRotationField = o.localRotationField;
			localScaleField = o.localScaleField;
		}

		// --- hierarchy ---
		public Transform parent
		{
			get { return parentField; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, null) || p.isDestroyed) p = null;
			if (p == parentField) return;
			for (Transform t = p; t != null; t = t.parentField)
				if (t == this) { Debug.LogError("SetParent: " + name + " cannot be its own descendant"); return; }
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			GameObject go = gameObjectField;
			bool before = go.activeInHierarchy;
			if (parentField != null) parentField.children.Remove(this);
			parentField = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScaleField = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			Engine.ParentChanged(go, before);
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		public Transform root
		{
			get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; }
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		/// <summary>
		/// Unity gives a root transform its index among the scene's root objects, but this stub
		/// always returns 0 for a transform without a parent.
		/// </summary>
		public int GetSiblingIndex() { return parentField == null ? 0 : parentField.children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			// Unity reorders the scene's root objects when a root transform's sibling index is
			// set, but this stub does nothing when there is no parent.
			if (parentField == null) return;
			List<Transform> list = parentField.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		// --- place ---
		public Vector3 localPosition { get { return localPositionField; } set { localPositionField = value; } }
		public Quaternion localRotation { get { return localRotationField; } set { localRotationField = value; } }
		public Vector3 localScale { get { return localScaleField; } set { localScaleField = value; } }
		public Vector3 localEulerAngles { get { return localRotationField.eulerAngles; } set { localRotationField = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentField == null ? localPositionField : parentField.TransformPoint(localPositionField); }
			set { localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentField == null ? localRotationField : parentField.rotation * localRotationField; }
			set { localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPositionField + localRotationField * Vector3.Scale(localScaleField, p);
			return parentField == null ? v : parentField.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 w)
		{
			Vector3 v = parentField == null ? w : parentField.InverseTransformPoint(w);
			v = Quaternion.Inverse(localRotationField) * (v - localPositionField);
			return new Vector3(Div(v.x, localScaleField.x), Div(v.y, localScaleField.y), Div(v.z, localScaleField.z));
		}

		/// <summary>Turns by the Euler angles (degrees) about the object's own axes.</summary>
		public void Rotate(Vector3 eulers) { localRotationField = localRotationField * Quaternion.Euler(eulers); }
	}

	/// <summary>A UI transform. Plain maths: anchoredPosition is the local x/y; rect is sizeDelta around the centre (the pivot).</summary>
	public sealed class RectTransform : Transform
	{
		[NonSerialized] internal Vector2 sizeDeltaField = new Vector2(100, 100);
		[NonSerialized] internal Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		internal override void CopyPlaceFrom(Transform o)
		{
			base.CopyPlaceFrom(o);
			if (o is RectTransform r)
			{
				sizeDeltaField = r.sizeDeltaField; anchorMaxField = r.anchorMaxField;
			}
		}

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPositionField.x, localPositionField.y); }
			set { localPositionField = new Vector3(value.x, value.y, localPositionField.z); }
		}
		public Vector2 sizeDelta { get { return sizeDeltaField; } set { sizeDeltaField = value; } }
		public Vector2 anchorMax { get { return anchorMaxField; } set { anchorMaxField = value; } }
		public Rect rect
		{
			// In Unity, rect also depends on the anchors and the pivot, adding the anchor span of
			// the parent's rect to sizeDelta. This stub ignores anchorMax and always centres on a
			// pivot of one half.
			get { return new Rect(-0.5f * sizeDeltaField.x, -0.5f * sizeDeltaField.y, sizeDeltaField.x, sizeDeltaField.y); }
		}
	}
}
