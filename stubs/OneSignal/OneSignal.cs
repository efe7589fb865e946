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

namespace OneSignalPush.MiniJSON
{
    // The scripts name this namespace of the SDK; nothing in it is called.
    public static class Json { }
}

namespace NotificationSamples
{
    // The scripts name this namespace of the SDK samples; nothing in it is called.
    public static class NotificationSamplesNamespace { }
}
