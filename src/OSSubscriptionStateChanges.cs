/*
 * Pairs the earlier and the new subscription state for a subscription change.
 */
using UnityEngine;

public class OSSubscriptionStateChanges
{
   public OSSubscriptionState to;
   public OSSubscriptionState from;
}
