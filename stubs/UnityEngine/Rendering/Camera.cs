// Stand-in for Unity's UnityEngine.Camera (not the engine): maps screen and world points plainly from its transform and the screen size.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The first enabled camera tagged MainCamera, else the first camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Object o in Lifecycle.FindAll(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		// Half the visible height at a depth in front of the camera.
		float HalfHeight(float depth)
		{
			return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float hh = HalfHeight(p.z);
			Vector3 local = new Vector3((p.x / Screen.width - 0.5f) * 2f * hh * aspect, (p.y / Screen.height - 0.5f) * 2f * hh, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float hh = HalfHeight(local.z);
			if (hh == 0f)
				return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
			return new Vector3((local.x / (2f * hh * aspect) + 0.5f) * Screen.width, (local.y / (2f * hh) + 0.5f) * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}
}
