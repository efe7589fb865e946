/*
 * Static profile of the signed-in player, filled by Login and FBholder; its GameObject is kept
 * alive through scene loads.
 */
using UnityEngine;

public class User : MonoBehaviour
{
    /// <summary>
    /// Stats are kept as strings, exactly as split from the server reply.
    /// </summary>
    public static string username = "aa", nickname = "000", password = " ", duit = "1000", menang, kalah, gems = "0";
    public static string typeRoom;
    public static string roomNumber;

    public static bool loginFB;

    private void Awake()
    {
        DontDestroyOnLoad(transform.gameObject);
    }

}
