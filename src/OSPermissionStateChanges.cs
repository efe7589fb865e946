/*
 * Pairs the earlier and the new permission state for a permission change.
 */
using UnityEngine;

public class OSPermissionStateChanges
{
   public OSPermissionState to;
   public OSPermissionState from;
}
