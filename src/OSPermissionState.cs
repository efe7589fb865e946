/*
 * Records whether a prompt was shown, plus the current notification permission status.
 */
using UnityEngine;

public class OSPermissionState
{
   public bool hasPrompted;
   public OSNotificationPermission status;
}
