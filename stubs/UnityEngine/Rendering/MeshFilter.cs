// Stand-in for Unity's UnityEngine.MeshFilter (not the engine): holds a mesh; reading mesh gives the filter its own copy, as in Unity.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh shared;
		[System.NonSerialized] Mesh instance;

		public Mesh sharedMesh { get { return shared; } set { shared = value; instance = null; } }

		public Mesh mesh
		{
			get
			{
				if (instance == null)
				{
					instance = shared != null ? (Mesh)shared.CloneAsset() : new Mesh();
					shared = instance;
				}
				return instance;
			}
			set
			{
				shared = instance = value;
			}
		}
	}
}
