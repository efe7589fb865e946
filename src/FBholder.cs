/*
 * Handles Facebook sign-in. Awake initializes the SDK and finds the Login component on the same
 * object. FBlogin asks for read permissions, and AuthCallBack, on success, queries the Graph API
 * for the user's first name and id. DisplayName then starts CheckLoginFB with that id, which posts
 * it to the game server, fills the static User fields from the reply and loads the lobby scene.
 * Login also calls CheckLoginFB directly to resume a remembered Facebook session, so Awake must
 * have set the login field first.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using FB = Facebook.Unity.FB;

public class FBholder : MonoBehaviour
{
    private Login login;
    public Image profilePic;
    public Text text;
    public Text t;
    private string ID;

    private void Awake()
    {
        FB.Init(SetInit, OnHideUnity);
        login = GetComponent<Login>();
    }

    private void SetInit()
    {
        if (FB.IsLoggedIn)
        {
            Debug.Log("FB is logged in");
        }
        else
        {
            Debug.Log("FB is not logged in");
        }
    }

    /// <summary>
    /// Pauses game time by setting timeScale to 0 while the SDK hides the game, and restores it to
    /// 1 when the game is shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    public void FBlogin()
    {
        Sound.instance.click.Play();
        List<string> permission = new List<string>();
        permission.Add("public_profile");
        permission.Add("email");
        permission.Add("user_friends");
        // AuthCallBack runs when the login dialog finishes, whatever the outcome.
        FB.LogInWithReadPermissions(permission, AuthCallBack);
    }

    /// <summary>
    /// An error is checked before login state. Without an error, only a logged-in result goes on to
    /// fetch the profile; otherwise the profile picture is hidden.
    /// </summary>
    private void AuthCallBack(IResult result)
    {
        if (result.Error != null)
        {
            text.text = result.Error.ToString();
            Debug.Log(result.Error);
        }
        else
        {
            text.text = "not error";
            if (FB.IsLoggedIn)
            {
                FBmenus(FB.IsLoggedIn);
                text.text = "fb login";
            }
            else
            {

                profilePic.gameObject.SetActive(false);
                text.text = "fb not login";
                Debug.Log("FB is not logged in");
            }
        }
    }
    private void FBmenus(bool isLoggedIn)
    {

        if (isLoggedIn)
        {
            t.text = "aaa";
            FB.API("/me?fields=first_name", HttpMethod.GET, DisplayName);
        }
    }

    private void DisplayName(IResult result)
    {
        // Indexing ResultDictionary throws if a key is absent, so a reply without first_name or id
        // stops here before the coroutine starts.
        string data = result.ResultDictionary["first_name"].ToString();
        ID = result.ResultDictionary["id"].ToString();
        t.text = result.Error;

        // The Facebook id, not a name, is what the server receives as the username.
        StartCoroutine(CheckLoginFB(ID));
    }

    private void DisplayPic(IGraphResult result)
    {
        if (result.Texture != null)
        {
            profilePic.sprite = Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), new Vector2());
        }
        else
        {
            Debug.Log(result.Error);
        }
    }


    public IEnumerator CheckLoginFB(string username)
    {
        login.loading.SetActive(true);
        string url = "http://game-server.example/php/LoginFB.php";


        WWWForm form = new WWWForm();
        form.AddField("usernamePost", username);

        WWW getData = new WWW(url, form);
        yield return getData;

        // The reply is a semicolon-separated record. Index 0 is skipped and indexes 1 to 5 become
        // nickname, duit, menang, kalah and gems, so fewer than six fields counts as a failure.
        // For example, "x;Ann;1000;3;2;5" gives nickname Ann and gems 5.
        string[] userData = getData.text.Trim().Split(';');
        if (userData.Length < 6)
        {
            login.loading.SetActive(false);
            // Shows the network error when there is one, otherwise the server's trimmed text.
            login.ShowMessage(getData.error ?? getData.text.Trim());
            yield break;
        }

        User.username = username;
        User.nickname = userData[1];
        User.duit = userData[2];
        User.menang = userData[3];
        User.kalah = userData[4];
        User.gems = userData[5];
        User.loginFB = true;

        // These keys let Login.Start skip the form on the next launch: login 1 with fb 1 routes
        // back into CheckLoginFB with the saved id.
        PlayerPrefs.SetString("username", User.username);
        PlayerPrefs.SetInt("login", 1);
        PlayerPrefs.SetInt("fb", 1);

        login.loading.SetActive(true);
        
        UnityEngine.SceneManagement.SceneManager.LoadScene("lobby");
    }
}
