using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// Pairs a user string with its GameObject; the constructor starts both flags false.
/// </summary>
public struct ShareUserData
{
    public string user;
    public GameObject userObj;
    public bool isActive;
    public bool isFail;

    public ShareUserData(string _user, GameObject _userObj)
    {
        user = _user;
        userObj = _userObj;
        isActive = false;
        isFail = false;
    }
}

public class ShareManager
{

    static VoxelBusters.NativePlugins.Sharing.SharingCompletion mCompletion;

	/// <summary>
	/// Builds a share sheet with the message, optionally adds a screenshot, anchors the popover at
	/// the last touch, then shows it with FinishedSharing as its callback.
	/// </summary>
	public static void Share (string shareMsg, bool useScreenshot)
    {
        // Create share composer
        ShareSheet _shareComposer = new ShareSheet();
        _shareComposer.Text = shareMsg;    

        // attach screenshot
        if (useScreenshot)
        {
            _shareComposer.AttachScreenShot();
        }

        // set popover position
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();

        // show composer
        NPBinding.Sharing.ShowView(_shareComposer, FinishedSharing);
    }

    /// <summary>
    /// Share passes this to NPBinding.Sharing.ShowView to receive the eShareResult.
    /// </summary>
    public static void FinishedSharing(eShareResult result)
    {
    }
}
