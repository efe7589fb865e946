/// <summary>
/// Holds an action's ID and its kind, either Opened or ActionTaken.
/// </summary>
public class OSNotificationAction
{
   public enum ActionType { Opened, ActionTaken }
   public string actionID;
   public ActionType type;
}
