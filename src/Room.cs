using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using Firebase.Unity.Editor;

/// <summary>
/// Holds the current room's identity and rematch flags in static fields shared across scenes, and
/// keeps its GameObject alive through scene loads.
/// </summary>
public class Room : MonoBehaviour
{
    public static string number;
    public static string player;
    public static string rematch;
    /// <summary>
    /// Null until a room is chosen; Rematch checks it before querying.
    /// </summary>
    public static string type = null;
    public static bool balik;

    public static bool noRematch;

    public Text p, n, t;

    public string pl, numb, ty;
    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }
}
