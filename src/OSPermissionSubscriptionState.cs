/*
 * Bundles the current permission state and the current subscription state together.
 */
using UnityEngine;

public class OSPermissionSubscriptionState {
	public OSPermissionState permissionStatus;
	public OSSubscriptionState subscriptionStatus;
}
