/*
 * Holds the subscription setting, user ID, push token and subscribed flag.
 */
using UnityEngine;

public class OSSubscriptionState
{
   public bool userSubscriptionSetting;
   public string userId;
   public string pushToken;
   public bool subscribed;
}
