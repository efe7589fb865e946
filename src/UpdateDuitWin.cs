/*
 * Coroutines that post account changes to PHP endpoints as form fields and copy the server's reply
 * into static User fields. Each one does nothing for the username "BOT". Replies are either a
 * single value or a semicolon-separated list, and each coroutine reads fixed positions from the
 * list, stopping early when it is too short. NambahDuit also mirrors the new balance into the
 * current room in the Firebase database, using the reference set up in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;

public class UpdateDuitWin : MonoBehaviour
{

    DatabaseReference reference;

    void Awake()
    {
        // Set this before calling into the realtime database.
        FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://YOUR_PROJECT_ID.firebaseio.com/");
        reference = FirebaseDatabase.DefaultInstance.RootReference;
    }
    /// <summary>
    /// Logs in again with the given credentials to refresh the stored values; replies matching
    /// either error string are ignored, and a success reply needs at least seven fields, with
    /// User.duit, menang, kalah and gems taken from positions 3 to 6.
    /// </summary>
    public IEnumerator GetDuitGem(string username, string password)
    {
        if (username != "BOT")
        {
            string url = "https://game-server.example/php/Login.php";

            WWWForm form = new WWWForm();
            form.AddField("usernamePost", username);
            form.AddField("passwordPost", password);

            WWW getData = new WWW(url, form);
            yield return getData;

            if (username != null || password != null)
            {
                if (getData.text.Trim() != "password incorrect" && getData.text.Trim() != "username not found")
                {
                    string[] userData = getData.text.Trim().Split(new char[] { ';' });
                    if (userData.Length < 7) yield break;
                    User.duit = userData[3];
                    User.menang = userData[4];
                    User.kalah = userData[5];
                    User.gems = userData[6];


                }
            }
        }
    }

    public IEnumerator NambahDuit(string username, string tambah, string player)
    {
        if (username != "BOT")
        {
            // The price follows Room.type: 100 for small, 250 for medium and 500 for any other
            // type, and it is sent alongside the amount to add.
            int harga = 0;
            if (Room.type == "small")
            {
                harga = 100;
            }
            else if (Room.type == "medium")
            {
                harga = 250;
            }
            else
            {
                harga = 500;
            }

            string url = "http://game-server.example/php/UpdateDuit.php";

            WWWForm form = new WWWForm();
            form.AddField("usernamePost", username);
            form.AddField("tambahPost", tambah);
            form.AddField("hargaPost", harga);

            WWW getData = new WWW(url, form);
            yield return getData;

            if (getData.error != null) yield break;
            // The whole reply is taken as the new duit value; it goes into User only for the local
            // player but is written to the room for every player, so the other clients see it.
            string duit = getData.text;
            if (player == Room.player)
            {
                User.duit = duit;
            }
            
            reference.Child(Room.type).Child(Room.number).Child("players").Child(player).Child("duit").SetValueAsync(duit);
            Debug.Log(player + " " + duit);
        }
        
    }

    /// <summary>
    /// The reply must hold at least three fields; positions 1 and 2 become User.menang and
    /// User.kalah, and position 0 is not read.
    /// </summary>
    public IEnumerator UpdateWin(string username, string menang)
    {
        if (username != "BOT")
        {
            string url = "http://game-server.example/php/UpdateWin.php";

            WWWForm form = new WWWForm();
            form.AddField("usernamePost", username);
            form.AddField("menangPost", menang);

            WWW getData = new WWW(url, form);
            yield return getData;
            string[] userData = getData.text.Trim().Split(new char[] { ';' });
            if (userData.Length < 3) yield break;
            User.menang = userData[1];
            User.kalah = userData[2];
        }
    }
    public IEnumerator UpdateGems(string username, string gems)
    {
        if (username != "BOT")
        {
            string url = "http://game-server.example/php/UpdateGems.php";

            WWWForm form = new WWWForm();
            form.AddField("usernamePost", username);
            form.AddField("gemsPost", gems);

            WWW getData = new WWW(url, form);
            yield return getData;
            if (getData.error != null) yield break;
            // The whole reply text becomes User.gems, as a single value and not a list.
            User.gems = getData.text;
        }
    }

    /// <summary>
    /// Sends both amounts in one request; positions 1 and 2 of the reply update User.duit and
    /// User.gems, and at least three fields are required.
    /// </summary>
    public IEnumerator Beli(string username, string duit, string gems)
    {
        if (username != "BOT")
        {
            string url = "http://game-server.example/php/BeliDuit.php";

            WWWForm form = new WWWForm();
            form.AddField("usernamePost", username);
            form.AddField("duitPost", duit);
            form.AddField("gemsPost", gems);

            WWW getData = new WWW(url, form);
            yield return getData;
            string[] userData = getData.text.Trim().Split(new char[] { ';' });
            if (userData.Length < 3) yield break;
            User.duit = userData[1];
            User.gems = userData[2];
        }
    }

    private void OnDisable()
    {
    }
}
