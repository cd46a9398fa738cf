// The Share dialog prefabs that PersistantUI opens, as the saved scene held them.
using UnityEngine;

public static class ShareDialogs
{
	public static void Build(PersistantUI ui)
	{
		Inspector.Prefabs["ShareDialogManager.ShareUserItemPrefab"] = new[] { typeof(tk2dUIItem) };

		// The pullout, hidden until the share button opens it, holds the friend rows and the add button.
		ShareDialogManager share = new GameObject("ShareDialog").AddComponent<ShareDialogManager>();
		Transform dialog = share.transform.Find("Dialog");
		share.items = Scenes.Buttons(dialog, "CloseButton");
		share.shareButton = Inspector.Make<tk2dUIItem>("ShareButton", dialog);
		share.sendButton = Inspector.Make<tk2dUIItem>("SendButton", dialog);
		share.sharePullout = dialog.Find("SharePullout");
		share.addButton = Inspector.Make<tk2dUIItem>("AddButton", share.sharePullout);
		Inspector.Place(share, share.sharePullout, "shareScroller");
		ui.ShareDialogPrefab = Inspector.Asset(share);
	}
}
