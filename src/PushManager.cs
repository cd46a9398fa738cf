/*
 * Registers the device for alert, badge and sound notifications, including remote ones, through
 * the native plugin. It logs when the app launches from, or receives, a local or remote
 * notification. The most recently awakened instance is exposed through a static property.
 * Notification event handlers are attached in OnEnable and removed in OnDisable. A helper can also
 * schedule a single local notification five seconds ahead.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public class PushManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so any instance awakened later replaces the earlier one, and it stays null
    /// until the first Awake.
    /// </summary>
    static PushManager _instance = null;

    public static PushManager instance {
        get { return _instance; }
    }

    void Awake() {
        _instance = this;
    }

    void Start () {
        // Registration happens once, when the component starts, while the event handlers below are
        // reattached on every enable.
        NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
        NPBinding.NotificationService.RegisterForRemoteNotifications();
    }

    void OnEnable() {
        // These events are static on NotificationService, so handlers must be removed in OnDisable
        // or a disabled or destroyed manager would still receive them.
        NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
        NotificationService.DidLaunchWithRemoteNotificationEvent += DidLaunchWithRemoteNotificationEvent;

        NotificationService.DidReceiveLocalNotificationEvent += DidReceiveLocalNotificationEvent;
        NotificationService.DidReceiveRemoteNotificationEvent += DidReceiveRemoteNotificationEvent;
    }

    void OnDisable() {
        NotificationService.DidLaunchWithLocalNotificationEvent -= DidLaunchWithLocalNotificationEvent;
        NotificationService.DidLaunchWithRemoteNotificationEvent -= DidLaunchWithRemoteNotificationEvent;

        NotificationService.DidReceiveLocalNotificationEvent -= DidReceiveLocalNotificationEvent;
        NotificationService.DidReceiveRemoteNotificationEvent -= DidReceiveRemoteNotificationEvent;
    }

    /// <summary>
    /// All four handlers only log, and none of them reads the notification payload.
    /// </summary>
    void DidLaunchWithLocalNotificationEvent(CrossPlatformNotification _notification) { //boot
        print("PUSH: Launched with local notification!");
    }

    void DidReceiveLocalNotificationEvent(CrossPlatformNotification _notification) { //focus
        print("PUSH: Received local notification!");
    }

    void DidLaunchWithRemoteNotificationEvent(CrossPlatformNotification _notification) {
        print("PUSH: Launched with remote notification!");
    }

    void DidReceiveRemoteNotificationEvent(CrossPlatformNotification _notification) {
        print("PUSH: Received remote notification!");
    }

    /// <summary>
    /// Schedules one non-repeating local notification to fire five seconds after this call.
    /// </summary>
    void AddLocalNotification() {
        print ("Push in 5 seconds!");
        
        CrossPlatformNotification _notification = CreateLocalNotification(5, eNotificationRepeatInterval.NONE);
        
        NPBinding.NotificationService.ScheduleLocalNotification(_notification);
    }
    
    /// <summary>
    /// Builds a notification with fixed text that fires _fireAfterSec seconds after the current
    /// local time, so a value of 5 sets FireDate to now plus 5 s. The iOS part adds an alert action
    /// and the Android part a content title.
    /// </summary>
    CrossPlatformNotification CreateLocalNotification(long _fireAfterSec, eNotificationRepeatInterval _repeatInterval) {
        // Create new notification
        CrossPlatformNotification.iOSSpecificProperties _iOSProperties   = new CrossPlatformNotification.iOSSpecificProperties();
        _iOSProperties.HasAction      = true;
        _iOSProperties.AlertAction    = "This is the alert!";
        
        
        CrossPlatformNotification.AndroidSpecificProperties _androidProperties  = new CrossPlatformNotification.AndroidSpecificProperties();
        _androidProperties.ContentTitle = "This is the title!";
        
        return new CrossPlatformNotification() {
            AlertBody           = "This is the body!",
            FireDate            = System.DateTime.Now.AddSeconds(_fireAfterSec),
            RepeatInterval      = _repeatInterval,
            iOSProperties       = _iOSProperties,
            AndroidProperties   = _androidProperties
        };
    }
}
