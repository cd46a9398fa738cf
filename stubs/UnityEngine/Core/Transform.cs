// Stand-in for Unity's UnityEngine.Transform (not the engine): the hierarchy, local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTf;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentTf == null ? localPos : parentTf.TransformPoint(localPos); }
			set { localPos = parentTf == null ? value : parentTf.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTf == null ? localRot : parentTf.rotation * localRot; }
			set { localRot = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get { return parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPos, localRot, localScl);
				return parentTf == null ? local : parentTf.localToWorldMatrix * local;
			}
		}

		public Transform parent { get { return parentTf; } set { SetParent(value, true); } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTf != null)
					t = t.parentTf;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTf)
				return;
			for (Transform t = parent; t != null; t = t.parentTf)
				if (t == this)
					return;
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			bool was = go.IsLive;
			if (parentTf != null)
				parentTf.children.Remove(this);
			parentTf = parent;
			if (parent != null)
				parent.children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			Lifecycle.LiveChanged(go, was);
		}

		public void SetAsFirstSibling()
		{
			if (parentTf == null)
				return;
			parentTf.children.Remove(this);
			parentTf.children.Insert(0, this);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			for (Transform t = this; t != null; t = t.parentTf)
				p = t.localRot * Vector3.Scale(t.localScl, p) + t.localPos;
			return p;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentTf != null)
				p = parentTf.InverseTransformPoint(p);
			p = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers.x, eulers.y, eulers.z);
		}

		// Direct child by name, or a path of names ("A/B"); null when missing.
		internal Transform FindExisting(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.go.name == part && !c.destroyed)
					{
						next = c;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		// Missing children are made blank (the scene or prefab would have held them).
		public Transform Find(string n)
		{
			// Unity's Transform.Find returns null for a missing segment; this one never returns
			// null, so a caller's null check cannot catch a wrong path.
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = t.FindExisting(part);
				if (next == null)
				{
					next = new GameObject(part).tf;
					next.go.blank = true;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		internal RectTransform ToRect()
		{
			RectTransform r = this as RectTransform;
			if (r != null)
				return r;
			r = new RectTransform();
			r.go = go;
			r.parentTf = parentTf;
			r.children = children;
			r.localPos = localPos;
			r.localRot = localRot;
			r.localScl = localScl;
			foreach (Transform c in children)
				c.parentTf = r;
			if (parentTf != null)
				parentTf.children[parentTf.children.IndexOf(this)] = r;
			go.components[0] = r;
			go.tf = r;
			return r;
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}
