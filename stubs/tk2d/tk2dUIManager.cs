// Stand-in for 2D Toolkit's tk2dUIManager (not the library): the lazily made singleton holding the input switch.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager instance;

	public bool InputEnabled = true;

	public static tk2dUIManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("tk2dUIManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<tk2dUIManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}
}
