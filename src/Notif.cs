/*
 * Starts OneSignal push notifications when the component starts. It registers an empty handler for
 * opened notifications and shows notifications as system notifications even while the app is in
 * focus.
 */
using UnityEngine;
using OneSignalPush.MiniJSON;
using NotificationSamples;

public class Notif : MonoBehaviour {

    private static OneSignal.NotificationOpened notificationOpenedHandler;

    // Use this for initialization
    void Start () {

        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID")
                      .HandleNotificationOpened(HandleNotificationOpened)
                      .EndInit();
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;

    }

    static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
    }
}
