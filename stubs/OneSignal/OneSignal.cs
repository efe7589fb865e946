// Stand-in for the OneSignal push SDK: records the init and delivers nothing.
public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public static OSInFocusDisplayOption inFocusDisplayType;
    public static string appId;
    public static bool initialized;

    public static UnityBuilder StartInit(string appId)
    {
        OneSignal.appId = appId;
        return new UnityBuilder();
    }

    public class UnityBuilder
    {
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            return this;
        }

        public void EndInit()
        {
            initialized = true;
        }
    }
}

public class OSNotification { }

public enum OSNotificationPermission { NotDetermined, Denied, Authorized }

// The scripts name these namespaces of the SDK and its samples; nothing in them is called.
namespace OneSignalPush.MiniJSON { }

namespace NotificationSamples { }
