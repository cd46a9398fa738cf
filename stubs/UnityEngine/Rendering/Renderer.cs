// Stand-in for Unity's UnityEngine.Renderer (not the engine): holds its material and flags; nothing is drawn.
namespace UnityEngine
{
	public abstract class Renderer : Component
	{
		Material shared;
		[System.NonSerialized] Material instance;

		public bool enabled = true;
		public bool isVisible { get { return enabled && go.activeInHierarchy; } }

		// The renderer's own copy of its shared material, made on first use as in Unity.
		public Material material
		{
			get
			{
				if (instance == null)
				{
					instance = shared != null ? new Material(shared) : new Material((Shader)null);
					shared = instance;
				}
				return instance;
			}
			set
			{
				shared = instance = value;
			}
		}

		public Material sharedMaterial { get { return shared; } set { shared = value; instance = null; } }

		// World box: the mesh's bounds (a unit cube without a mesh) placed by the transform.
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = (MeshFilter)go.Existing(typeof(MeshFilter));
				Bounds local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(local.center), new Vector3(Mathf.Abs(local.size.x * s.x), Mathf.Abs(local.size.y * s.y), Mathf.Abs(local.size.z * s.z)));
			}
		}
	}
}
