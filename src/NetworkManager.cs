/*
 * Client for a level-sharing game server: one persistent MonoBehaviour whose public coroutines
 * each send a single HTTP request through Unity's WWW, parse the SimpleJSON reply and report back
 * through a matching pair of Success and Failed events. Account calls (login, create, guest,
 * recover, reset) sign their form with an MD5 privatekey header. The other calls either put their
 * sorted form fields into an HS256 JWT header next to the saved session token, or, for plain
 * reads, embed the user ID in a GET path. Login, Create, CreateGuest, Migrate and Reset fill the
 * static user fields and the PlayerPrefs login keys that later calls read, so one of them has to
 * succeed first. A reply carrying a version error goes to VersionError, which sends the player
 * back to the login screen with input blocked, and no Failed event fires. Most coroutines set
 * their own event pair to null when they finish, so listeners subscribe again before each
 * StartCoroutine.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq; 
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

using System.Security.Cryptography;  

using JWT;
 
/// <summary>
/// How to use:
/// StartCoroutine(NetworkManager.instance.CloudLoad());
/// NetworkManager.instance.OnCloudLoadSuccess += delegate(JSONNode save) {
/// 	Debug.Log("yay");
/// };
/// NetworkManager.instance.OnCloudLoadFailed += delegate(string error) {
/// 	Debug.Log("oops");
/// };
/// </summary>
public class NetworkManager : MonoBehaviour {

	/// <summary>
	/// Set only by the first NetworkManager to run Awake; it stays null before that, so anything
	/// that reads it earlier gets null.
	/// </summary>
	public static NetworkManager instance { get { return _instance; } }
	private static NetworkManager _instance;

	/// <summary>
	/// Static, so it outlives scene loads and the instance itself. It holds -1 until Login, Create,
	/// CreateGuest, Migrate or Reset succeeds; most signed forms and the mission, leak and
	/// level-list paths embed it, so a call made before then sends -1 as the user.
	/// </summary>
	public static int loggedInUserID = -1;
	/// <summary>
	/// Migrate sends this value as username_old, so a migration starts from whichever account is
	/// currently in memory; before any login it is the literal "Default".
	/// </summary>
	public static string loggedInUsername = "Default";
	/// <summary>
	/// Overwritten by each successful login-type reply with its email field; Reset reads it from
	/// the nested userdata object instead.
	/// </summary>
	public static string loggedInEmail = string.Empty;

	/// <summary>
	/// One form field. The same sorted list of these feeds both the POST body and the JWT payload,
	/// so every pair in the list appears in both.
	/// </summary>
	public struct FormData
	{
		public string Key;
		public string Value;

		public FormData(string _Key, string _Value)
		{
			Key = _Key;
			Value = _Value;
		}
	}

	public const int LazloUserID = 12;
	
	/// <summary>
	/// Appended last to each string that Login, Create, CreateGuest, Recover and Reset hash into
	/// their privatekey header.
	/// </summary>
	private string pKey = "YOUR_PRIVATE_KEY";
	private string pKeyAES = "YOUR_AES_KEY";
	/// <summary>
	/// HS256 secret that CreateTokenHeader signs the authv2 JWT with.
	/// </summary>
	private string tokenKey = "YOUR_TOKEN_KEY";
	
	/// <summary>
	/// Replaced by ServerURL in Awake, so this initial value only matters before then. Paths below
	/// are appended with no separator, so the base has to end in a slash for baseURL + "user/login"
	/// to form a valid path.
	/// </summary>
	private string baseURL = "https://levels-api.example/";
	// The server address setting; this machine's stand-in when it is not set.
	public static string ServerURL { get { return Environment.GetEnvironmentVariable("LEVELS_API_URL") ?? "http://127.0.0.1:5080/"; } }
	
	/// <summary>
	/// Relative paths under baseURL. loginURL, createURL, createGuestURL, recoverURL and resetURL
	/// are also hashed into privatekey, so changing one of those strings changes the header value
	/// as well as the address.
	/// </summary>
	private string createURL = "user/create";
	private string createGuestURL = "user/createguest";
	private string migrateURL = "user/migrate";
	private string recoverURL = "user/recover";
	private string resetURL = "user/reset";
	private string loginURL = "user/login";
	private string loadURL = "user/load";
	private string saveURL = "user/save";
	
	/// <summary>
	/// Level paths. The GET listings extend theirs with /userid/page/perPage; the POST actions send
	/// their fields in the form instead.
	/// </summary>
	private string uploadURL = "level/upload";
	private string latestURL = "level/latest";
	private string featuredURL = "level/featured";
	private string recentURL = "level/recent";
	private string userURL = "level/user";
	private string likedURL = "level/liked";
	private string searchURL = "level/search";
	private string scoreURL = "level/score";
	private string scoreLocalURL = "level/score/local";
	private string flagURL = "level/flag";
	private string likeURL = "level/like";
	private string rateURL = "level/rate";
	
	/// <summary>
	/// leakURL and missionURL are read with GET and the user ID as the last path segment; the other
	/// paths in this group take signed POSTs.
	/// </summary>
	private string leakURL = "user/leak";
	private string missionURL = "user/mission";
	private string unlockURL = "level/unlock";
	private string purchaseURL = "user/purchase";
	private string missionRewardURL = "user/missionreward";
	private string missionDeleteURL = "user/missiondelete";
	private string randomURL = "level/random";
	private string rewardURL = "user/reward";
	
	/// <summary>
	/// shareURL and sharedURL hold the same path: ShareLevel POSTs to it, while SharedLevels issues
	/// a GET with /userid/page/perPage appended.
	/// </summary>
	private string shareURL = "level/share";
	private string sharedURL = "level/share";
	/// <summary>
	/// UserExists appends the escaped username to this path rather than the user ID.
	/// </summary>
	private string existsURL = "user/exists";

    private string barrierURL = "user/barrierunlock";

    /// <summary>
    /// Unlike the others this path has no user/ or level/ prefix, so ValidatePurchase posts to
    /// baseURL plus "validate".
    /// </summary>
    private string validatePurchaseURL = "validate";
	
	/// <summary>
	/// Each request coroutine raises at most one event of its pair per run. Success gets the parsed
	/// reply (the listings and Missions pass its items child). Failed gets the server's error
	/// string, WWW's error text or "Request failed.". Neither fires when the error is a version
	/// error.
	/// </summary>
	public event Action<SimpleJSON.JSONNode> OnLoginSuccess;
	public event Action<string> OnLoginFailed;
	
	public event Action<SimpleJSON.JSONNode> OnCreateSuccess;
	public event Action<string> OnCreateFailed;
	
	public event Action<SimpleJSON.JSONNode> OnCreateGuestSuccess;
	public event Action<string> OnCreateGuestFailed;
	
	public event Action<SimpleJSON.JSONNode> OnMigrateSuccess;
	public event Action<string> OnMigrateFailed;
	
	public event Action<SimpleJSON.JSONNode> OnRecoverSuccess;
	public event Action<string> OnRecoverFailed;
	
	public event Action<SimpleJSON.JSONNode> OnResetSuccess;
	public event Action<string> OnResetFailed;
	
	public event Action<SimpleJSON.JSONNode> OnCloudLoadSuccess;
	public event Action<string> OnCloudLoadFailed;

	public event Action<SimpleJSON.JSONNode> OnCloudSaveSuccess;
	public event Action<string> OnCloudSaveFailed;

	public event Action<SimpleJSON.JSONNode> OnLikeSuccess;
	public event Action<string> OnLikeFailed;
	
	public event Action<SimpleJSON.JSONNode> OnFlagSuccess;
	public event Action<string> OnFlagFailed;
	
	public event Action<SimpleJSON.JSONNode> OnRateSuccess;
	public event Action<string> OnRateFailed;
	
	/// <summary>
	/// Carries the levelID that UploadScore was called with, not a value from the reply.
	/// </summary>
	public event Action<SimpleJSON.JSONNode, int> OnScoreSuccess;
	public event Action<string> OnScoreFailed;
	
	/// <summary>
	/// Carries the levelname passed to UploadLocalScore.
	/// </summary>
	public event Action<SimpleJSON.JSONNode, string> OnScoreLocalSuccess;
	public event Action<string> OnScoreLocalFailed;

	public event Action<SimpleJSON.JSONNode> OnLatestLevelsSuccess;
	public event Action<string> OnLatestLevelsFailed;
	
	public event Action<SimpleJSON.JSONNode> OnFeaturedLevelsSuccess;
	public event Action<string> OnFeaturedLevelsFailed;
	
	public event Action<SimpleJSON.JSONNode> OnRecentLevelsSuccess;
	public event Action<string> OnRecentLevelsFailed;
	
	public event Action<SimpleJSON.JSONNode> OnUserLevelsSuccess;
	public event Action<string> OnUserLevelsFailed;
	
	public event Action<SimpleJSON.JSONNode> OnLikedLevelsSuccess;
	public event Action<string> OnLikedLevelsFailed;
	
	public event Action<SimpleJSON.JSONNode> OnSearchLevelsSuccess;
	public event Action<string> OnSearchLevelsFailed;

	/// <summary>
	/// Raised by UploadLevel once the request has finished, whatever the outcome, including a
	/// version error.
	/// </summary>
	public event Action OnUploadLevelComplete;
	public event Action<SimpleJSON.JSONNode> OnUploadLevelSuccess;
	public event Action<string> OnUploadLevelFailed;
	public event Action<float> OnUploadLevelProgress;
	
	public event Action<SimpleJSON.JSONNode> OnLeakSuccess;
	public event Action<string> OnLeakFailed;
	
	public event Action<SimpleJSON.JSONNode> OnMissionsSuccess;
	public event Action<string> OnMissionsFailed;

	public event Action<SimpleJSON.JSONNode> OnUnlockSuccess;
	public event Action<string> OnUnlockFailed;

	/// <summary>
	/// Success passes the reply, the cost Purchase was called with and the Transform it was given
	/// (null by default). Failed passes the Transform too, so the handler can find the menu item
	/// the purchase came from.
	/// </summary>
	public event Action<SimpleJSON.JSONNode, int, Transform> OnPurchaseSuccess;
	public event Action<string, Transform> OnPurchaseFailed;
	
	public event Action<SimpleJSON.JSONNode> OnMissionRewardSuccess;
	public event Action<string> OnMissionRewardFailed;

	public event Action<SimpleJSON.JSONNode> OnMissionDeleteSuccess;
	public event Action<string> OnMissionDeleteFailed;

	public event Action<SimpleJSON.JSONNode> OnRandomSuccess;
	public event Action<string> OnRandomFailed;
	
	/// <summary>
	/// The string is the rewardid that was requested, echoed back.
	/// </summary>
	public event Action<SimpleJSON.JSONNode, string> OnRewardSuccess;
	public event Action<string> OnRewardFailed;

	public event Action<SimpleJSON.JSONNode> OnSharedLevelsSuccess;
	public event Action<string> OnSharedLevelsFailed;
	
	public event Action<SimpleJSON.JSONNode> OnShareSuccess;
	public event Action<string> OnShareFailed;
	
	public event Action<SimpleJSON.JSONNode> OnUserExistsSuccess;
	public event Action<string> OnUserExistsFailed;

	/// <summary>
	/// Passes the barrier name and cost that were given to BarrierUnlock.
	/// </summary>
	public event Action<SimpleJSON.JSONNode, string, int> OnBarrierSuccess;
	public event Action<string> OnBarrierFailed;

	public event Action<SimpleJSON.JSONNode> OnValidatePurchaseSuccess;
	public event Action<string> OnValidatePurchaseFailed;

	/// <summary>
	/// Kept as a field rather than a local so Update can read its progress while UploadLevel waits;
	/// it keeps the last request after that request finishes.
	/// </summary>
	private WWW levelUploadRequest;
	
	/// <summary>
	/// Runs once per NetworkManager. The first one keeps itself in _instance and survives scene
	/// loads; any later one removes its whole GameObject at once, so only one stays alive.
	/// </summary>
	void Awake () 
	{
		// Read before the singleton check, so a duplicate also sets its own copy just before it is
		// destroyed; the live instance's value comes from its own Awake.
		baseURL = ServerURL;

		// singleton
		if( _instance == null )
		{
			_instance = this;
			// Keeps the object, and the coroutines started on it, running across scene changes.
			DontDestroyOnLoad( this.gameObject );
		}
		else
		{
			// DestroyImmediate takes the GameObject and every component on it, not just this
			// script.
			DestroyImmediate( this.gameObject );
		}
	}
	
	/// <summary>
	/// Progress is pushed only when an upload is held and someone listens. Once UploadLevel nulls
	/// OnUploadLevelProgress at the end, this stops firing even though levelUploadRequest stays
	/// set.
	/// </summary>
	void Update () 
	{
		if (levelUploadRequest != null && OnUploadLevelProgress != null)
		{
			OnUploadLevelProgress(levelUploadRequest.progress);
		}
	}

	/// <summary>
	/// Assigning null drops every subscriber of each event listed, including ones added by other
	/// objects. A coroutine still waiting on its request then finds its handlers null and reports
	/// nothing. OnUploadLevelComplete is not in the list and keeps its subscribers.
	/// </summary>
	public void ClearAllCallbacks()
	{
		OnLoginSuccess					= null;
		OnLoginFailed 					= null;
		OnCreateSuccess 				= null;
		OnCreateFailed					= null;
		OnCreateGuestSuccess			= null;
		OnCreateGuestFailed				= null;
		OnMigrateSuccess				= null;
		OnMigrateFailed					= null;
		OnRecoverSuccess				= null;
		OnRecoverFailed					= null;
		OnResetSuccess					= null;
		OnResetFailed					= null;
		OnCloudLoadSuccess				= null;
		OnCloudLoadFailed				= null;
		OnCloudSaveSuccess				= null;
		OnCloudSaveFailed				= null;
		OnLikeSuccess					= null;
		OnLikeFailed					= null;
		OnFlagSuccess					= null;
		OnFlagFailed					= null;
		OnRateSuccess					= null;
		OnRateFailed					= null;
		OnScoreSuccess					= null;
		OnScoreFailed					= null;
		OnScoreLocalSuccess				= null;
		OnScoreLocalFailed				= null;
		OnLatestLevelsSuccess			= null;
		OnLatestLevelsFailed			= null;
		OnFeaturedLevelsSuccess			= null;
		OnFeaturedLevelsFailed			= null;
		OnRecentLevelsSuccess			= null;
		OnRecentLevelsFailed			= null;
		OnUserLevelsSuccess				= null;
		OnUserLevelsFailed				= null;
		OnLikedLevelsSuccess			= null;
		OnLikedLevelsFailed				= null;
		OnSearchLevelsSuccess			= null;
		OnSearchLevelsFailed			= null;
		OnUploadLevelSuccess			= null;
		OnUploadLevelFailed				= null;
		OnUploadLevelProgress			= null;
		OnLeakSuccess					= null;
		OnLeakFailed					= null;	
		OnMissionsSuccess				= null;
		OnMissionsFailed				= null;	
		OnUnlockSuccess					= null;
		OnUnlockFailed					= null;
		OnPurchaseSuccess				= null;
		OnPurchaseFailed				= null;
		OnMissionRewardSuccess			= null;
		OnMissionRewardFailed			= null;
		OnMissionDeleteSuccess			= null;
		OnMissionDeleteFailed			= null;
		OnRandomSuccess					= null;
		OnRandomFailed					= null;
		OnRewardSuccess					= null;
		OnRewardFailed					= null;
		OnSharedLevelsSuccess			= null;
		OnSharedLevelsFailed			= null;
		OnShareSuccess					= null;
		OnShareFailed					= null;
		OnUserExistsSuccess				= null;
		OnUserExistsFailed				= null;
		OnBarrierSuccess				= null;
		OnBarrierFailed					= null;
		OnValidatePurchaseSuccess		= null;
		OnValidatePurchaseFailed		= null;
    }
	
	#region Utility
	
	/// <summary>
	/// Returns the pairs sorted by key with the default string comparer, so the order fields were
	/// added in does not matter: adding userid then id yields id, userid. OrderBy is stable, so two
	/// pairs with the same key keep their relative order.
	/// </summary>
	private List<FormData> CreateAuthData(List<FormData> authData)
	{
		var orderedData = authData.OrderBy(x => x.Key);
		authData = orderedData.ToList();
		return authData;
	}
	
	/// <summary>
	/// Adds one form field per pair in list order, so the posted body follows the same sorted order
	/// as the JWT claims.
	/// </summary>
	private WWWForm CreateAuthForm(List<FormData> authData)
	{
		var form = new WWWForm();
		foreach(var data in authData)
			form.AddField(data.Key, data.Value);
		return form;
	}
	
	/// <summary>
	/// Builds the JWT payload from the same pairs as the form, signs it with tokenKey and adds two
	/// headers to the dictionary passed in. authv2 carries that JWT, and token carries the session
	/// token saved at the last successful login. Dictionary.Add throws on a repeated key, so the
	/// list must not hold the same key twice.
	/// </summary>
	private Dictionary<string, string> CreateTokenHeader(Dictionary<string, string> headers, string url, List<FormData> authData)
	{
		var jsonObj = new Dictionary<string, object>();
		foreach(var data in authData)
			jsonObj.Add(data.Key, data.Value);
		
		// The serializer is a static setting on JsonWebToken, so it is set before each Encode and
		// applies to every other user of that class as well.
		JsonWebToken.JsonSerializer = new NewtonJsonSerializer();
		string token = JsonWebToken.Encode(jsonObj, tokenKey, JwtHashAlgorithm.HS256);
		
		headers.Add("authv2", token);
		// PlayerPrefs.GetString returns an empty string for a key never set, so a call made before
		// any login sends an empty token header.
		headers.Add("token", PlayerPrefs.GetString("lastToken"));
		
		return headers;
	}
	
	// The saved login's password is kept sealed with a key from this device, its IV in lastIV.
	public static void SavePassword(string password)
	{
		// The key is the MD5Sum of the device identifier, taken as UTF-8 bytes; LoadPassword
		// derives it the same way, and both must stay in step for stored passwords to read back.
		var aes = new SimpleAES(Encoding.UTF8.GetBytes(SimpleAES.MD5Sum(SystemInfo.deviceUniqueIdentifier)));
		// Both keys are written together, because LoadPassword treats a password stored without an
		// IV as plain text.
		PlayerPrefs.SetString("lastIV", aes.encodedIV);
		PlayerPrefs.SetString("lastPassword", aes.Encrypt(password));
	}
	
	// Empty after a logout; one saved before sealing (no IV) reads as it is.
	public static string LoadPassword()
	{
		string password = PlayerPrefs.GetString("lastPassword");
		// An empty password returns empty. A password with no lastIV returns the stored text
		// unchanged: lastPassword "pw" with no IV gives "pw".
		if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(PlayerPrefs.GetString("lastIV")))
			return password;
		
		// Same key derivation as SavePassword.
		var aes = new SimpleAES(Encoding.UTF8.GetBytes(SimpleAES.MD5Sum(SystemInfo.deviceUniqueIdentifier)));
		// The saved IV is set on the object before GenerateAES runs, and Decrypt is called last;
		// this mirrors how SavePassword left encodedIV and the ciphertext.
		aes.encodedIV = PlayerPrefs.GetString("lastIV");
		aes.GenerateAES();
		try
		{
			return aes.Decrypt(password);
		}
		catch (CryptographicException)
		{
			// Sealed on another device, as after a backup is restored: no saved login.
			return string.Empty;
		}
	}

    /// <summary>
    /// Returns true only for "server-outdated" or "client-outdated", matched after ToLower so
    /// "Client-Outdated" counts too; by then VersionError has already run. Null, empty or any other
    /// text returns false, and callers then raise their own Failed event.
    /// </summary>
    private bool CheckVersionError(string error)
    {
        bool versionError = false;

        // The emptiness check keeps ToLower from running on null.
        if (!string.IsNullOrEmpty(error))
        {
            switch (error.ToLower())
            {
                case "server-outdated":
                    {
                        versionError = true;
                        VersionError("server-outdated");

                        break;
                    }
                case "client-outdated":
                    {
                        versionError = true;
                        VersionError("client-outdated");

                        break;
                    }
            }
        }

        return versionError;
    }

    /// <summary>
    /// Handles an outdated client or server. It tags the event when an AnalyticsManager exists,
    /// marks SaveManager outdated and clears the saved login. It then takes the player to the Login
    /// scene, or animates that screen when already there, and finally blocks input and shows a
    /// localized message.
    /// </summary>
    private void VersionError(string type)
    {
        if (AnalyticsManager.instance != null)
        {
			AnalyticsManager.instance.TagEvent(type);
		}

        // IsOutdated is set and the saved login cleared before the scene changes, so whatever runs
        // on the Login scene already sees both.
        SaveManager.IsOutdated = true;
        SaveManager.ResetLoginSaved();


        // we're outdated, we need an update, reload the game

        if (Application.loadedLevelName == "Login")
        {
            // Already on the Login scene, so nothing is loaded: the login screen is blanked and
            // animated in place.
            LoginUIManager.instance.EnableBlank();
            LoginUIManager.instance.AnimateLogin();
        }
        else
        {
            // Any other scene loads Login through PersistantUI.
            PersistantUI.instance.LoadScene("Login");
        }

        // Set in both branches, after the scene choice.
        PersistantUI.instance.inputBlockLoader = true;// - FAILSAFE

        // Input through tk2dUIManager is switched off; no code in this class turns it back on.
        tk2dUIManager.Instance.InputEnabled = false;

        // The blocker gets the raw type plus text looked up under "error-codes/" + type, e.g.
        // "error-codes/client-outdated".
        PersistantUI.instance.EnableBlocker(type, CuriousLocalization.GetLocalizedString("error-codes/" + type));
    }
	
	#endregion

	#region MISSION
	
	/// <summary>
	/// Claims a mission reward by signing userid and id and posting them. On success it copies
	/// maxlevel and maxcurrency from the reply into SaveManager and refreshes the stats display,
	/// then raises OnMissionRewardSuccess with the whole reply.
	/// </summary>
	public IEnumerator MissionReward(int id)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("id", id.ToString()));
		
		// Sorting comes first because the form and the JWT are both built from the sorted list;
		// for this call both carry id, then userid.
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		// form.headers supplies the base headers of the POST; authv2 and token are added to it
		// here and the client version after.
		var headers = CreateTokenHeader(form.headers, missionRewardURL, authData);

	    // Every request in this class carries this client version header.
	    CuriousUtilities.AddClientVersion(headers);

		// Passing a body makes WWW send a POST.
		var request = new WWW(baseURL + missionRewardURL, form.data, headers);
		
		// The coroutine resumes once the request finishes, whether it succeeded or not.
		yield return request;
		
		// WWW sets error for transport failures and for HTTP error statuses, but the body may
		// still hold the server's JSON error, so it is parsed before falling back to WWW's text.
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			// SimpleJSON returns a node that compares equal to null for a missing key, so this
			// tests for an error field. A 400 reply of {"error":"x"} raises
			// OnMissionRewardFailed("x"), while {"error":"client-outdated"} goes to VersionError
			// and raises nothing.
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnMissionRewardFailed != null)
                {
					OnMissionRewardFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				// No usable JSON error in the body, so WWW's own message is reported, such as a
				// status line or a connection failure.
				Log(request.error);
				
				if (OnMissionRewardFailed != null)
				{
					OnMissionRewardFailed(request.error);
				}
			}
		}
		else
		{
			// A successful status can still carry an error field, so the same checks repeat on
			// this branch.
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			// A body that does not parse, or parses to an empty object such as {}, ends as
			// "Request failed.".
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					// Written before the handler is raised, so the handler already sees the new
					// totals on SaveManager and in the stats UI.
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					// Reached through PersistantUI.instance, so that object has to exist when a
					// good reply arrives.
					PersistantUI.instance.UpdateStats();
					
					if (OnMissionRewardSuccess != null)
					{
						OnMissionRewardSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnMissionRewardFailed != null)
                    {
						OnMissionRewardFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnMissionRewardFailed != null)
				{
					OnMissionRewardFailed("Request failed.");
				}
			}
		}
		
		// Listeners are one-shot: both events are cleared after every outcome, so subscribe again
		// before the next call. If two MissionReward runs overlap, the first to finish also
		// removes the second's listeners.
		OnMissionRewardSuccess 		= null;
		OnMissionRewardFailed		= null;
	}

	/// <summary>
	/// Deletes a mission with the same signed userid and id post as MissionReward; success changes
	/// no local state and passes the whole reply on.
	/// </summary>
	public IEnumerator MissionDelete(int id)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("id", id.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, missionDeleteURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + missionDeleteURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnMissionDeleteFailed != null)
                {
					OnMissionDeleteFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnMissionDeleteFailed != null)
				{
					OnMissionDeleteFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnMissionDeleteSuccess != null)
					{
						OnMissionDeleteSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnMissionDeleteFailed != null)
                    {
						OnMissionDeleteFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnMissionDeleteFailed != null)
				{
					OnMissionDeleteFailed("Request failed.");
				}
			}
		}
		
		OnMissionDeleteSuccess 		= null;
		OnMissionDeleteFailed		= null;
	}

	#endregion

	#region PURCHASE
	
	/// <summary>
	/// Buys an item by signing userid, type, item and cost and posting them. The optional menuItem
	/// Transform is not sent; it only rides along to whichever event is raised.
	/// </summary>
	public IEnumerator Purchase(string type, string item, int cost, Transform menuItem = null)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("type", type));
		authData.Add(new FormData("item", item));
		authData.Add(new FormData("cost", cost.ToString()));
		
		// Sorted order here is cost, item, type, userid.
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, purchaseURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + purchaseURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnPurchaseFailed != null)
                {
					OnPurchaseFailed(jsonCheck["error"].Value, menuItem);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnPurchaseFailed != null)
				{
					OnPurchaseFailed(request.error, menuItem);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnPurchaseSuccess != null)
					{
						// cost is the value passed in, not one read from the reply.
						OnPurchaseSuccess(json, cost, menuItem);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnPurchaseFailed != null)
                    {
						OnPurchaseFailed(json["error"].Value, menuItem);
					}
				}
			}
			else
			{
				// Purchase does not clear its events when it ends, so listeners stay subscribed
				// across purchases until removed or ClearAllCallbacks runs.
				if (OnPurchaseFailed != null)
				{
					OnPurchaseFailed("Request failed.", menuItem);
				}
			}
		}
	}

    /// <summary>
    /// Sends platform, product_id and token for validation. No userid is included, and the form
    /// field named token is the value passed in, separate from the session token header that
    /// CreateTokenHeader also adds.
    /// </summary>
    public IEnumerator ValidatePurchase(string platform, string productID, string token)
    {
        var authData = new List<FormData>();
        authData.Add(new FormData("platform", platform));
        authData.Add(new FormData("product_id", productID));
        authData.Add(new FormData("token", token));

        // Sorting keeps the added order here: platform, product_id, token.
        authData = CreateAuthData(authData);
        var form = CreateAuthForm(authData);
        var headers = CreateTokenHeader(form.headers, validatePurchaseURL, authData);

        CuriousUtilities.AddClientVersion(headers);

        var request = new WWW(baseURL + validatePurchaseURL, form.data, headers);

        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);

            if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
            {
                Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnValidatePurchaseFailed != null)
                {
                    OnValidatePurchaseFailed(jsonCheck["error"].Value);
                }
            }
            else
            {
                Log(request.error);

                if (OnValidatePurchaseFailed != null)
                {
                    OnValidatePurchaseFailed(request.error);
                }
            }
        }
        else
        {
            Log(request.text);

            SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);

            if (json != null && json.Count > 0)
            {
                if (json["error"] == null)
                {
                    if (OnValidatePurchaseSuccess != null)
                    {
                        OnValidatePurchaseSuccess(json);
                    }
                }
                else
                {
                    if (!CheckVersionError(json["error"].Value) && OnValidatePurchaseFailed != null)
                    {
                        OnValidatePurchaseFailed(json["error"].Value);
                    }
                }
            }
            else
            {
                // Like Purchase, this method leaves its events subscribed when it finishes.
                if (OnValidatePurchaseFailed != null)
                {
                    OnValidatePurchaseFailed("Request failed.");
                }
            }
        }
    }

    #endregion

    #region USER MISSIONS

	/// <summary>
	/// Fetches the user's missions with a GET: no body and no JWT or privatekey, only the client
	/// version header and the user ID as the last path segment.
	/// </summary>
	public IEnumerator Missions()
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

		// A null body makes WWW issue a GET, such as baseURL + "user/mission/5" for user 5.
		var request = new WWW(baseURL + missionURL + "/" + loggedInUserID, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnMissionsFailed != null)
                {
					OnMissionsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnMissionsFailed != null)
				{
					OnMissionsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnMissionsSuccess != null)
					{
						// Only the items child goes to the handler, not the whole reply.
						OnMissionsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnMissionsFailed != null)
                    {
						OnMissionsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnMissionsFailed != null)
				{
					OnMissionsFailed("Request failed.");
				}
			}
		}
		
		OnMissionsSuccess 		= null;
		OnMissionsFailed		= null;
	}

	#endregion
	
	#region LEAK

	/// <summary>
	/// Same GET shape as Missions, on the leak path; a good reply also updates maxlevel and
	/// maxcurrency in SaveManager before OnLeakSuccess gets the whole reply.
	/// </summary>
	public IEnumerator Leak()
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + leakURL + "/" + loggedInUserID, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnLeakFailed != null)
                {
					OnLeakFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnLeakFailed != null)
				{
					OnLeakFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					if (OnLeakSuccess != null)
					{
						OnLeakSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnLeakFailed != null)
                    {
						OnLeakFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnLeakFailed != null)
				{
					OnLeakFailed("Request failed.");
				}
			}
		}
		
		OnLeakSuccess 		= null;
		OnLeakFailed		= null;
	}

	#endregion
	
	#region CLOUD
	
	/// <summary>
	/// Uploads the caller's save. The node is serialized with ToString into the savedata field,
	/// which the JWT signs too, so the token grows with the save.
	/// </summary>
	public IEnumerator CloudSave(SimpleJSON.JSONNode json)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		// json must be non-null, since ToString is called on it here.
		authData.Add(new FormData("savedata", json.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, saveURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + saveURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnCloudSaveFailed != null)
                {
					OnCloudSaveFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnCloudSaveFailed != null)
				{
					OnCloudSaveFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode result = SimpleJSON.JSON.Parse(request.text);
			
			if (result != null && result.Count > 0)
			{
				if (result["error"] == null)
				{
					// The reply says whether new missions or shared levels exist; both flags are
					// stored before the handler runs.
					SaveManager.HasNewMissions				= result["new_missions"].AsBool;
					SaveManager.HasNewShared				= result["new_shared"].AsBool;

				    // The badge refresh is skipped when no TitleUIManager instance exists; the
				    // flags are stored either way.
				    if (TitleUIManager.instance != null)
				    {
                        TitleUIManager.instance.UpdatePlayAlertBadge();
				    }
					
					if (OnCloudSaveSuccess != null)
					{
						OnCloudSaveSuccess(result);
					}
				}
				else
				{
                    if (!CheckVersionError(result["error"].Value) && OnCloudSaveFailed != null)
                    {
						OnCloudSaveFailed(result["error"].Value);
					}
				}
			}
			else
			{
				if (OnCloudSaveFailed != null)
				{
					OnCloudSaveFailed("Request failed.");
				}
			}
		}
		
		OnCloudSaveSuccess 		= null;
		OnCloudSaveFailed		= null;
	}
	
	/// <summary>
	/// Fetches the cloud save: only userid is signed and posted, and the whole reply goes to
	/// OnCloudLoadSuccess, as in the usage note on the class.
	/// </summary>
	public IEnumerator CloudLoad()
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, loadURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + loadURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnCloudLoadFailed != null)
                {
					OnCloudLoadFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnCloudLoadFailed != null)
				{
					OnCloudLoadFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnCloudLoadSuccess != null)
					{
						OnCloudLoadSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnCloudLoadFailed != null)
                    {
						OnCloudLoadFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnCloudLoadFailed != null)
				{
					OnCloudLoadFailed("Request failed.");
				}
			}
		}
		
		OnCloudLoadSuccess 		= null;
		OnCloudLoadFailed		= null;
	}
	
	#endregion
	
	#region EXISTS

	/// <summary>
	/// Asks whether a username exists with a GET; neither the user ID nor any signature is
	/// involved.
	/// </summary>
	public IEnumerator UserExists(string username)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

		// EscapeDataString keeps the name inside one path segment, e.g. "a b/c" becomes
		// "a%20b%2Fc".
		var request = new WWW(baseURL + existsURL + "/" + Uri.EscapeDataString(username), null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnUserExistsFailed != null)
                {
					OnUserExistsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnUserExistsFailed != null)
				{
					OnUserExistsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnUserExistsSuccess != null)
					{
						OnUserExistsSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnUserExistsFailed != null)
                    {
						OnUserExistsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnUserExistsFailed != null)
				{
					OnUserExistsFailed("Request failed.");
				}
			}
		}
		
		OnUserExistsSuccess 		= null;
		OnUserExistsFailed			= null;
	}

	#endregion

	#region USER
	
	/// <summary>
	/// Logs in with username and password as plain form fields, signed by an MD5 privatekey header
	/// instead of a JWT. On success it fills the static user fields and SaveManager totals. It then
	/// saves the username, the encrypted password and the session token to PlayerPrefs before
	/// raising OnLoginSuccess.
	/// </summary>
	public IEnumerator Login(string username, string password)
	{
		var form = new WWWForm();
		form.AddField("username", username);
		form.AddField("password", password);
		
		// The hash input is plain concatenation with no separators: loginURL, then username,
		// password and pKey, e.g. "user/login" + "ann" + "pw" + pKey.
		var privatekey = SimpleAES.MD5Sum(loginURL + username + password + pKey);
		
		// Headers start from the form's own and gain privatekey and the client version.
		var headers = form.headers;
		headers.Add("privatekey", privatekey);

	    CuriousUtilities.AddClientVersion(headers);
		
		// The privatekey travels only in a header, never in the body.
		var request = new WWW(baseURL + loginURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnLoginFailed != null)
                {
					OnLoginFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnLoginFailed != null)
				{
					OnLoginFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					// From here on, signed calls and level-list paths carry this ID instead of -1.
					loggedInUserID				= json["id"].AsInt;
					loggedInUsername			= json["username"].Value;
					loggedInEmail				= json["email"].Value;
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					// The username saved is the one typed, not the one in the reply.
					PlayerPrefs.SetString("lastUsername", username);
					SavePassword(password);
					// The token is stored before the handler runs, so any request the handler
					// starts sends the new token header.
					PlayerPrefs.SetString("lastToken", json["token"].Value);

					if (OnLoginSuccess != null)
					{
						OnLoginSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnLoginFailed != null)
                    {
						OnLoginFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnLoginFailed != null)
				{
					OnLoginFailed("Request failed.");
				}
			}
		}
		
		OnLoginSuccess 	= null;
		OnLoginFailed	= null;
	}
	
	/// <summary>
	/// Creates an account; same flow as Login, with email added to the form and to the hash after
	/// the password.
	/// </summary>
	public IEnumerator Create(string username, string password, string email)
	{
		var form = new WWWForm();
		form.AddField("username", username);
		form.AddField("password", password);
		form.AddField("email", email);
		
		// Hash order is createURL, username, password, email, pKey.
		var privatekey = SimpleAES.MD5Sum(createURL + username + password + email + pKey);
		
		var headers = form.headers;
		headers.Add("privatekey", privatekey);

	    CuriousUtilities.AddClientVersion(headers);
		
		var request = new WWW(baseURL + createURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnCreateFailed != null)
                {
					OnCreateFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnCreateFailed != null)
				{
					OnCreateFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					loggedInUserID				= json["id"].AsInt;
					loggedInUsername			= json["username"].Value;
					loggedInEmail				= json["email"].Value;
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					PlayerPrefs.SetString("lastUsername", username);
					SavePassword(password);
					PlayerPrefs.SetString("lastToken", json["token"].Value);

					if (OnCreateSuccess != null)
					{
						OnCreateSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnCreateFailed != null)
                    {
						OnCreateFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnCreateFailed != null)
				{
					OnCreateFailed("Request failed.");
				}
			}
		}
		
		OnCreateSuccess 	= null;
		OnCreateFailed		= null;
	}
	
	/// <summary>
	/// Creates a guest account from a random password alone; the reply supplies the username, and
	/// that is what gets saved as lastUsername.
	/// </summary>
	public IEnumerator CreateGuest()
	{
		// Path.GetRandomFileName returns a random 8.3-style name, eight characters, a dot and
		// three more. It is sent as the password, and the client keeps it only in PlayerPrefs
		// through SavePassword.
		string password = System.IO.Path.GetRandomFileName();
		
		var form = new WWWForm();
		form.AddField("password", password);
		
		// Hash input is createGuestURL, password, pKey.
		var privatekey = SimpleAES.MD5Sum(createGuestURL + password + pKey);
		
		var headers = form.headers;
		headers.Add("privatekey", privatekey);

	    CuriousUtilities.AddClientVersion(headers);
		
		var request = new WWW(baseURL + createGuestURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnCreateGuestFailed != null)
                {
					OnCreateGuestFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnCreateGuestFailed != null)
				{
					OnCreateGuestFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					loggedInUserID				= json["id"].AsInt;
					loggedInUsername			= json["username"].Value;
					loggedInEmail				= json["email"].Value;
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					// Saved from the reply, since the caller supplied no username.
					PlayerPrefs.SetString("lastUsername", loggedInUsername);
					SavePassword(password);
					PlayerPrefs.SetString("lastToken", json["token"].Value);

					if (OnCreateGuestSuccess != null)
					{
						OnCreateGuestSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnCreateGuestFailed != null)
                    {
						OnCreateGuestFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnCreateGuestFailed != null)
				{
					OnCreateGuestFailed("Request failed.");
				}
			}
		}
		
		OnCreateGuestSuccess 	= null;
		OnCreateGuestFailed		= null;
	}
	
	/// <summary>
	/// Moves the current account to a new username, password and email, signed with the JWT. The
	/// old name comes from loggedInUsername, and no userid is sent.
	/// </summary>
	public IEnumerator Migrate(string username, string password, string email)
	{
		var authData = new List<FormData>();
		
		authData.Add(new FormData("username_old", loggedInUsername));
		authData.Add(new FormData("username", username));
		authData.Add(new FormData("password", password));
		authData.Add(new FormData("email", email));
		
		// Sorted order is email, password, username, username_old; a key that is a prefix of
		// another sorts first.
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, migrateURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + migrateURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnMigrateFailed != null)
                {
					OnMigrateFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnMigrateFailed != null)
				{
					OnMigrateFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					// On success the statics switch to the account in the reply, and its
					// credentials replace the saved login.
					loggedInUserID				= json["id"].AsInt;
					loggedInUsername			= json["username"].Value;
					loggedInEmail				= json["email"].Value;
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					PlayerPrefs.SetString("lastUsername", username);
					SavePassword(password);
					PlayerPrefs.SetString("lastToken", json["token"].Value);

					if (OnMigrateSuccess != null)
					{
						OnMigrateSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnMigrateFailed != null)
                    {
						OnMigrateFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnMigrateFailed != null)
				{
					OnMigrateFailed("Request failed.");
				}
			}
		}
		
		OnMigrateSuccess 	= null;
		OnMigrateFailed		= null;
	}
	
	/// <summary>
	/// Requests account recovery for an email. The hash covers only recoverURL, email and pKey, and
	/// success leaves local state untouched.
	/// </summary>
	public IEnumerator Recover(string email)
	{
		var form = new WWWForm();
		form.AddField("email", email);

		var privatekey = SimpleAES.MD5Sum(recoverURL + email + pKey);
		
		var headers = form.headers;
		headers.Add("privatekey", privatekey);

	    CuriousUtilities.AddClientVersion(headers);
		
		var request = new WWW(baseURL + recoverURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnRecoverFailed != null)
                {
					OnRecoverFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnRecoverFailed != null)
				{
					OnRecoverFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnRecoverSuccess != null)
					{
						OnRecoverSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnRecoverFailed != null)
                    {
						OnRecoverFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnRecoverFailed != null)
				{
					OnRecoverFailed("Request failed.");
				}
			}
		}
		
		OnRecoverSuccess 	= null;
		OnRecoverFailed		= null;
	}
	
	/// <summary>
	/// Sets a new password using the pin and, on success, logs the user in from the reply.
	/// </summary>
	public IEnumerator Reset(string email, string password, string code)
	{
		var form = new WWWForm();
		form.AddField("email", email);
		form.AddField("new_password", password);
		form.AddField("pin", code);

        // Only resetURL, email and pKey are hashed; new_password and pin go in the form outside
        // the hash.
        var privatekey = SimpleAES.MD5Sum(resetURL + email + pKey);
		
		var headers = form.headers;
		headers.Add("privatekey", privatekey);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + resetURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnResetFailed != null)
                {
					OnResetFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnResetFailed != null)
				{
					OnResetFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					// User fields sit under userdata in this reply, while maxlevel, maxcurrency
					// and token are read from the top level.
					loggedInUserID				= json["userdata"]["id"].AsInt;
					loggedInUsername			= json["userdata"]["username"].Value;
					loggedInEmail				= json["userdata"]["email"].Value;
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					PlayerPrefs.SetString("lastUsername", json["userdata"]["username"].Value);
					// SavePassword stores the new password, so the saved login matches the reset
					// account.
					SavePassword(password);
					PlayerPrefs.SetString("lastToken", json["token"].Value);

					if (OnResetSuccess != null)
					{
						OnResetSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnResetFailed != null)
                    {
						OnResetFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnResetFailed != null)
				{
					OnResetFailed("Request failed.");
				}
			}
		}
		
		OnResetSuccess 	= null;
		OnResetFailed	= null;
	}
	
	#endregion
	
	#region LEVEL ACTIONS
	
	/// <summary>
	/// Unlocks a level with signed userid and levelid; success passes the whole reply and changes
	/// nothing locally.
	/// </summary>
	public IEnumerator UnlockLevel(int levelID)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, unlockURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + unlockURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnUnlockFailed != null)
                {
					OnUnlockFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnUnlockFailed != null)
				{
					OnUnlockFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnUnlockSuccess != null)
					{
						OnUnlockSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnUnlockFailed != null)
                    {
						OnUnlockFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnUnlockFailed != null)
				{
					OnUnlockFailed("Request failed.");
				}
			}
		}
		
		OnUnlockSuccess 	= null;
		OnUnlockFailed		= null;
	}
	
	/// <summary>
	/// Same signed userid and levelid post as UnlockLevel, on the random path; the levelID argument
	/// goes out as levelid and the reply passes through unchanged.
	/// </summary>
	public IEnumerator RandomLevel(int levelID)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, randomURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + randomURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnRandomFailed != null)
                {
					OnRandomFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnRandomFailed != null)
				{
					OnRandomFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnRandomSuccess != null)
					{
						OnRandomSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnRandomFailed != null)
                    {
						OnRandomFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnRandomFailed != null)
				{
					OnRandomFailed("Request failed.");
				}
			}
		}
		
		OnRandomSuccess 	= null;
		OnRandomFailed		= null;
	}
	
	/// <summary>
	/// Likes a level with the signed userid and levelid pair; nothing local changes on success.
	/// </summary>
	public IEnumerator LikeLevel(int levelID)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, likeURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + likeURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnLikeFailed != null)
                {
					OnLikeFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnLikeFailed != null)
				{
					OnLikeFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnLikeSuccess != null)
					{
						OnLikeSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnLikeFailed != null)
                    {
						OnLikeFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnLikeFailed != null)
				{
					OnLikeFailed("Request failed.");
				}
			}
		}
		
		OnLikeSuccess 		= null;
		OnLikeFailed		= null;
	}
	
	/// <summary>
	/// Flags a level with the same signed pair, again leaving local state alone.
	/// </summary>
	public IEnumerator FlagLevel(int levelID)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, flagURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + flagURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnFlagFailed != null)
                {
					OnFlagFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnFlagFailed != null)
				{
					OnFlagFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnFlagSuccess != null)
					{
						OnFlagSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnFlagFailed != null)
                    {
						OnFlagFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnFlagFailed != null)
				{
					OnFlagFailed("Request failed.");
				}
			}
		}
		
		OnFlagSuccess 		= null;
		OnFlagFailed		= null;
	}
	
	/// <summary>
	/// Rates a level; type joins the signed pair, and sorting gives levelid, type, userid.
	/// </summary>
	public IEnumerator RateLevel(int levelID, string type)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		authData.Add(new FormData("type", type));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, rateURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + rateURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnRateFailed != null)
                {
					OnRateFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnRateFailed != null)
				{
					OnRateFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnRateSuccess != null)
					{
						OnRateSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnRateFailed != null)
                    {
						OnRateFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnRateFailed != null)
				{
					OnRateFailed("Request failed.");
				}
			}
		}
		
		OnRateSuccess 		= null;
		OnRateFailed		= null;
	}
	
	/// <summary>
	/// Shares a level with a list of recipients named in users.
	/// </summary>
	public IEnumerator ShareLevel(int levelID, List<string> users)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, shareURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		// Recipients are added after CreateTokenHeader, so the JWT covers only userid and levelid.
		// Each becomes its own field under the repeated name users[]; an empty list sends none,
		// and users must not be null.
		foreach(var user in users)
			form.AddField("users[]", user);
		
		var request = new WWW(baseURL + shareURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnShareFailed != null)
                {
					OnShareFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnShareFailed != null)
				{
					OnShareFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnShareSuccess != null)
					{
						OnShareSuccess(json);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnShareFailed != null)
                    {
						OnShareFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnShareFailed != null)
				{
					OnShareFailed("Request failed.");
				}
			}
		}
		
		OnShareSuccess 		= null;
		OnShareFailed		= null;
	}
	
	/// <summary>
	/// Sends a score for a level. On success it updates maxlevel and maxcurrency, refreshes the
	/// stats and passes levelID to the handler.
	/// </summary>
	public IEnumerator UploadScore(int levelID, int score)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelid", levelID.ToString()));
		// Signed order is levelid, score, userid.
		authData.Add(new FormData("score", score.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, scoreURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + scoreURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnScoreFailed != null)
                {
					OnScoreFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnScoreFailed != null)
				{
					OnScoreFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					if (OnScoreSuccess != null)
					{
						OnScoreSuccess(json, levelID);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnScoreFailed != null)
                    {
						OnScoreFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnScoreFailed != null)
				{
					OnScoreFailed("Request failed.");
				}
			}
		}
		
		OnScoreSuccess 		= null;
		OnScoreFailed		= null;
	}
	
	/// <summary>
	/// Sends a score for a level identified by name and world number, together with its par. The
	/// signed order is levelname, par, score, userid, worldnumber.
	/// </summary>
	public IEnumerator UploadLocalScore(string levelname, int worldnumber, int score, int par)
	{
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("levelname", levelname));
		authData.Add(new FormData("worldnumber", worldnumber.ToString()));
		authData.Add(new FormData("score", score.ToString()));
		authData.Add(new FormData("par", par.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, scoreLocalURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + scoreLocalURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnScoreLocalFailed != null)
                {
					OnScoreLocalFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnScoreLocalFailed != null)
				{
					OnScoreLocalFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					if (OnScoreLocalSuccess != null)
					{
						OnScoreLocalSuccess(json, levelname);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnScoreLocalFailed != null)
                    {
						OnScoreLocalFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnScoreLocalFailed != null)
				{
					OnScoreLocalFailed("Request failed.");
				}
			}
		}
		
		OnScoreLocalSuccess 	= null;
		OnScoreLocalFailed		= null;
	}
	
	#endregion

	//barrier
	public IEnumerator BarrierUnlock(string barriername, int cost)
	{
		// Unlocks a barrier for a cost. No local totals are updated here, and the name and cost go
		// back to OnBarrierSuccess unchanged.
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		authData.Add(new FormData("barriername", barriername));
		authData.Add(new FormData("cost", cost.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, barrierURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + barrierURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnBarrierFailed != null)
                {
					OnBarrierFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnBarrierFailed != null)
				{
					OnBarrierFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnBarrierSuccess != null)
					{
						OnBarrierSuccess(json, barriername, cost);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnBarrierFailed != null)
                    {
						OnBarrierFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnBarrierFailed != null)
				{
					OnBarrierFailed("Request failed.");
				}
			}
		}
		
		OnBarrierSuccess 	= null;
		OnBarrierFailed		= null;
	}

	//reward
	public IEnumerator Reward(string rewardid)
	{
		// Claims a reward by id. Success copies maxlevel and maxcurrency into SaveManager and
		// passes rewardid to the handler.
		var authData = new List<FormData>();
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		// reward_id sorts before userid in the signed list.
		authData.Add(new FormData("reward_id", rewardid));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, rewardURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + rewardURL, form.data, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnRewardFailed != null)
                {
					OnRewardFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnRewardFailed != null)
				{
					OnRewardFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					SaveManager.MaxLevel 		= json["maxlevel"].AsInt;
					SaveManager.MaxCurrency 	= json["maxcurrency"].AsInt;
					
					PersistantUI.instance.UpdateStats();
					
					if (OnRewardSuccess != null)
					{
						OnRewardSuccess(json, rewardid);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnRewardFailed != null)
                    {
						OnRewardFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnRewardFailed != null)
				{
					OnRewardFailed("Request failed.");
				}
			}
		}
		
		OnRewardSuccess 		= null;
		OnRewardFailed		= null;
	}
	
	#region LEVELS
	
	/// <summary>
	/// Pages of latest levels by GET, with user ID, page and perPage as path segments: user 5, page
	/// 2 and 20 per page give level/latest/5/2/20 under baseURL. The handler gets the reply's
	/// items.
	/// </summary>
	public IEnumerator LatestLevels(int page, int perPage)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

		var request = new WWW(baseURL + latestURL + "/" + loggedInUserID + "/" + page + "/" + perPage, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnLatestLevelsFailed != null)
                {
					OnLatestLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnLatestLevelsFailed != null)
				{
					OnLatestLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnLatestLevelsSuccess != null)
					{
						OnLatestLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnLatestLevelsFailed != null)
                    {
						OnLatestLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnLatestLevelsFailed != null)
				{
					OnLatestLevelsFailed("Request failed.");
				}
			}
		}
		
		OnLatestLevelsSuccess 		= null;
		OnLatestLevelsFailed		= null;
	}
	
	/// <summary>
	/// Same GET and items handling as LatestLevels, on the featured path.
	/// </summary>
	public IEnumerator FeaturedLevels(int page, int perPage)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

        var request = new WWW(baseURL + featuredURL + "/" + loggedInUserID + "/" + page + "/" + perPage, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnFeaturedLevelsFailed != null)
                {
					OnFeaturedLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnFeaturedLevelsFailed != null)
				{
					OnFeaturedLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnFeaturedLevelsSuccess != null)
					{
						OnFeaturedLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnFeaturedLevelsFailed != null)
                    {
						OnFeaturedLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnFeaturedLevelsFailed != null)
				{
					OnFeaturedLevelsFailed("Request failed.");
				}
			}
		}
		
		OnFeaturedLevelsSuccess 		= null;
		OnFeaturedLevelsFailed		= null;
	}
	
	/// <summary>
	/// Recent levels, with the same path shape and items handling.
	/// </summary>
	public IEnumerator RecentLevels(int page, int perPage)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

        var request = new WWW(baseURL + recentURL + "/" + loggedInUserID + "/" + page + "/" + perPage, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnRecentLevelsFailed != null)
                {
					OnRecentLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnRecentLevelsFailed != null)
				{
					OnRecentLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnRecentLevelsSuccess != null)
					{
						OnRecentLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnRecentLevelsFailed != null)
                    {
						OnRecentLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnRecentLevelsFailed != null)
				{
					OnRecentLevelsFailed("Request failed.");
				}
			}
		}
		
		OnRecentLevelsSuccess 		= null;
		OnRecentLevelsFailed		= null;
	}
	
	/// <summary>
	/// Levels for a user; the path always uses loggedInUserID, so it lists the current user's
	/// levels.
	/// </summary>
	public IEnumerator UserLevels(int page, int perPage)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

        var request = new WWW(baseURL + userURL + "/" + loggedInUserID + "/" + page + "/" + perPage, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnUserLevelsFailed != null)
                {
					OnUserLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnUserLevelsFailed != null)
				{
					OnUserLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnUserLevelsSuccess != null)
					{
						OnUserLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnUserLevelsFailed != null)
                    {
						OnUserLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnUserLevelsFailed != null)
				{
					OnUserLevelsFailed("Request failed.");
				}
			}
		}
		
		OnUserLevelsSuccess 		= null;
		OnUserLevelsFailed		= null;
	}
	
	/// <summary>
	/// Liked levels, with the same path shape and items handling.
	/// </summary>
	public IEnumerator LikedLevels(int page, int perPage)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

        var request = new WWW(baseURL + likedURL + "/" + loggedInUserID + "/" + page + "/" + perPage, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnLikedLevelsFailed != null)
                {
					OnLikedLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnLikedLevelsFailed != null)
				{
					OnLikedLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnLikedLevelsSuccess != null)
					{
						OnLikedLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnLikedLevelsFailed != null)
                    {
						OnLikedLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnLikedLevelsFailed != null)
				{
					OnLikedLevelsFailed("Request failed.");
				}
			}
		}
		
		OnLikedLevelsSuccess 		= null;
		OnLikedLevelsFailed		= null;
	}
	
	/// <summary>
	/// Search uses the same path segments plus a query string built from QueryList.
	/// </summary>
	public IEnumerator SearchLevels(int page, int perPage, Dictionary<string, string> QueryList)
	{
		int i = 0;
		string query = "?";
		// Pairs come in the dictionary's enumeration order; keys go in unescaped, and each value
		// loses its spaces before escaping. {name: "big map", tag: "x"} yields ?name=bigmap&tag=x.
		// Values must not be null.
		foreach(KeyValuePair<string, string> entry in QueryList)
		{
			// Every pair but the first is preceded by &; an empty QueryList leaves just ?.
			if(i != 0)
				query = query + "&";
			query = query + entry.Key + "=" + Uri.EscapeDataString(entry.Value.Replace(" ", string.Empty));
			i++;
		}

		// Escaped values hold no spaces, so this pass only changes keys, e.g. "min par" becomes
		// "minpar".
		query = query.Replace(" ", string.Empty);
		
		Log("SEARCH: " + query);
		
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

        // The query follows perPage directly, with no slash between.
        var request = new WWW(baseURL + searchURL + "/" + loggedInUserID + "/" + page + "/" + perPage + query, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnSearchLevelsFailed != null)
                {
					OnSearchLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnSearchLevelsFailed != null)
				{
					OnSearchLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnSearchLevelsSuccess != null)
					{
						OnSearchLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnSearchLevelsFailed != null)
                    {
						OnSearchLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnSearchLevelsFailed != null)
				{
					OnSearchLevelsFailed("Request failed.");
				}
			}
		}
		
		OnSearchLevelsSuccess 		= null;
		OnSearchLevelsFailed		= null;
	}
	
	/// <summary>
	/// Levels shared with the user: a GET on the share path with the usual user, page and perPage
	/// segments.
	/// </summary>
	public IEnumerator SharedLevels(int page, int perPage)
	{
	    var headers = new Dictionary<string, string>();
	    CuriousUtilities.AddClientVersion(headers);

        var request = new WWW(baseURL + sharedURL + "/" + loggedInUserID + "/" + page + "/" + perPage, null, headers);
		
		yield return request;
		
		if (!string.IsNullOrEmpty(request.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(request.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(request.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnSharedLevelsFailed != null)
                {
					OnSharedLevelsFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(request.error);
				
				if (OnSharedLevelsFailed != null)
				{
					OnSharedLevelsFailed(request.error);
				}
			}
		}
		else
		{
			Log(request.text);
			
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(request.text);
			
			if (json != null && json.Count > 0)
			{
				if (json["error"] == null)
				{
					if (OnSharedLevelsSuccess != null)
					{
						OnSharedLevelsSuccess(json["items"]);
					}
				}
				else
				{
                    if (!CheckVersionError(json["error"].Value) && OnSharedLevelsFailed != null)
                    {
						OnSharedLevelsFailed(json["error"].Value);
					}
				}
			}
			else
			{
				if (OnSharedLevelsFailed != null)
				{
					OnSharedLevelsFailed("Request failed.");
				}
			}
		}
		
		OnSharedLevelsSuccess 		= null;
		OnSharedLevelsFailed		= null;
	}
	
	#endregion
	
	#region LEVEL UPLOADING
	
	/// <summary>
	/// Uploads a level. The node is copied, stripped of name and time, and sent as SimpleJSON
	/// base64 with par and the mechanics summary alongside; Update reports progress while it runs.
	/// </summary>
	public IEnumerator UploadLevel(SimpleJSON.JSONNode levelJSON)
	{
		// Round-tripping through ToString and Parse gives a separate node, so the Remove calls
		// below leave the caller's levelJSON intact.
		var json = JSON.Parse(levelJSON.ToString());
		json.Remove("name");
		json.Remove("time");
		// par is read from the copy and also sent as its own field, so it appears both inside the
		// file and beside it.
		var levelPar = json["par"].AsInt;
		// Mechanics are computed from the stripped copy.
		var mechanicJSON = GetMechanics(json);

		var authData = new List<FormData>();
		
		authData.Add(new FormData("userid", loggedInUserID.ToString()));
		// The whole base64 file goes into the JWT as well as the form, so the token grows with the
		// level.
		authData.Add(new FormData("file", json.SaveToBase64()));

		authData.Add(new FormData("par", levelPar.ToString()));
		authData.Add(new FormData("mechanics", mechanicJSON.ToString()));
		
		authData = CreateAuthData(authData);
		var form = CreateAuthForm(authData);
		var headers = CreateTokenHeader(form.headers, uploadURL, authData);

	    CuriousUtilities.AddClientVersion(headers);

		// Stored in the field before yielding so Update can report progress during the upload.
		levelUploadRequest = new WWW(baseURL + uploadURL, form.data, headers);
		
		yield return levelUploadRequest;
		
		if (!string.IsNullOrEmpty(levelUploadRequest.error))
		{
			SimpleJSON.JSONNode jsonCheck = SimpleJSON.JSON.Parse(levelUploadRequest.text);
			
			if (jsonCheck != null && jsonCheck.Count > 0 && jsonCheck["error"] != null)
			{
				Log(levelUploadRequest.text);

                if (!CheckVersionError(jsonCheck["error"].Value) && OnUploadLevelFailed != null)
                {
					OnUploadLevelFailed(jsonCheck["error"].Value);
				}
			}
			else
			{
				Log(levelUploadRequest.error);
				
				if (OnUploadLevelFailed != null)
				{
					OnUploadLevelFailed(levelUploadRequest.error);
				}
			}
		}
		else
		{
			Log(levelUploadRequest.text);
			
			SimpleJSON.JSONNode result = SimpleJSON.JSON.Parse(levelUploadRequest.text);
			
			if (result != null && result.Count > 0)
			{
				if (result["error"] == null)
				{
					if (OnUploadLevelSuccess != null)
					{
						OnUploadLevelSuccess(result);
					}
				}
				else
				{
                    if (!CheckVersionError(result["error"].Value) && OnUploadLevelFailed != null)
                    {
						OnUploadLevelFailed(result["error"].Value);
					}
				}
			}
			else
			{
				if (OnUploadLevelFailed != null)
				{
					OnUploadLevelFailed("Request failed.");
				}
			}
		}
		
		// Fires after success or failure alike, and also after a version error.
		if (OnUploadLevelComplete != null)
		{
			OnUploadLevelComplete();
		}
		
		// Progress is cleared with the result events, which stops Update from reporting;
		// OnUploadLevelComplete keeps its listeners.
		OnUploadLevelSuccess 		= null;
		OnUploadLevelFailed			= null;
		OnUploadLevelProgress		= null;
	}
	
	/// <summary>
	/// Builds a flag object of fifteen mechanic_ keys, each 0, then sets a key to 1 when any entry
	/// of the level's objects array matches its SaveManager block id. Flags mark presence, not
	/// counts: objects holding BlockBoost twice and BlockLaser once give mechanic_boost 1,
	/// mechanic_laser 1 and every other key 0. Ids with no case are ignored.
	/// </summary>
	private JSONNode GetMechanics(SimpleJSON.JSONNode levelJSON)
	{
		var mechanicJSON = new SimpleJSON.JSONClass();
		
		// All keys are written first, so the summary lists every mechanic even for a level that
		// uses none.
		mechanicJSON["mechanic_down"].AsInt = 0;
		mechanicJSON["mechanic_up"].AsInt = 0;
		mechanicJSON["mechanic_updown"].AsInt = 0;
		mechanicJSON["mechanic_seesaw"].AsInt = 0;
		mechanicJSON["mechanic_tarpit"].AsInt = 0;
		mechanicJSON["mechanic_teleporter"].AsInt = 0;
		mechanicJSON["mechanic_rebound"].AsInt = 0;
		mechanicJSON["mechanic_boost"].AsInt = 0;
		mechanicJSON["mechanic_paintgrate"].AsInt = 0;
		mechanicJSON["mechanic_flipflop"].AsInt = 0;
		mechanicJSON["mechanic_pusher"].AsInt = 0;
		mechanicJSON["mechanic_pather"].AsInt = 0;
		mechanicJSON["mechanic_patrol"].AsInt = 0;
		mechanicJSON["mechanic_breakaway"].AsInt = 0;
		mechanicJSON["mechanic_laser"].AsInt = 0;

		foreach(var reqObject in levelJSON["objects"].AsArray)
		{
			// Each entry is read as an int. Case labels must be constants, so the SaveManager
			// block ids are compile-time values and no two may be equal.
			switch(reqObject.AsInt)
			{
				case SaveManager.BlockDown:
					mechanicJSON["mechanic_down"].AsInt = 1;
					break;
				case SaveManager.BlockUp:
					mechanicJSON["mechanic_up"].AsInt = 1;
					break;
				case SaveManager.BlockUpDown:
					mechanicJSON["mechanic_updown"].AsInt = 1;
					break;
				case SaveManager.BlockSeesaw:
					mechanicJSON["mechanic_seesaw"].AsInt = 1;
					break;
				case SaveManager.BlockTarpit:
					mechanicJSON["mechanic_tarpit"].AsInt = 1;
					break;
				case SaveManager.BlockTeleporter:
					mechanicJSON["mechanic_teleporter"].AsInt = 1;
					break;
				case SaveManager.BlockRebound:
					mechanicJSON["mechanic_rebound"].AsInt = 1;
					break;
				case SaveManager.BlockBoost:
					mechanicJSON["mechanic_boost"].AsInt = 1;
					break;
				case SaveManager.BlockPaintGrate:
					mechanicJSON["mechanic_paintgrate"].AsInt = 1;
					break;
				case SaveManager.BlockFlipFlop:
					mechanicJSON["mechanic_flipflop"].AsInt = 1;
					break;
				case SaveManager.BlockPusher:
					mechanicJSON["mechanic_pusher"].AsInt = 1;
					break;
				case SaveManager.BlockPather:
					mechanicJSON["mechanic_pather"].AsInt = 1;
					break;
				case SaveManager.BlockPatrol:
					mechanicJSON["mechanic_patrol"].AsInt = 1;
					break;
				case SaveManager.BlockBreakaway:
					mechanicJSON["mechanic_breakaway"].AsInt = 1;
					break;
				case SaveManager.BlockLaser:
					mechanicJSON["mechanic_laser"].AsInt = 1;
					break;
			}
		}
		
		Log("Mechanics: " + mechanicJSON.ToString());
		
		return mechanicJSON;
	}
	
	#endregion

	/// <summary>
	/// Single sink for the diagnostic text in this class: raw reply bodies, WWW errors, the search
	/// query and the mechanics summary.
	/// </summary>
	private void Log(string value)
	{
	}
}
