// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.NPBinding (not the plugin): a lazily made object carrying the native services.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public class NPBinding : MonoBehaviour
	{
		static NPBinding instance;

		NotificationService notificationService;
		Sharing sharing;
		UI ui;
		Billing billing;

		static NPBinding Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("NPBinding");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<NPBinding>();
					instance.notificationService = go.AddComponent<NotificationService>();
					instance.sharing = go.AddComponent<Sharing>();
					instance.ui = go.AddComponent<UI>();
					instance.billing = go.AddComponent<Billing>();
				}
				return instance;
			}
		}

		public static NotificationService NotificationService
		{
			get { return Instance.notificationService; }
		}

		public static Sharing Sharing
		{
			get { return Instance.sharing; }
		}

		public static UI UI
		{
			get { return Instance.ui; }
		}

		public static Billing Billing
		{
			get { return Instance.billing; }
		}
	}
}
