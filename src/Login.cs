/*
 * Drives the username and password screen. Start checks PlayerPrefs and, if a previous login was
 * saved, replays it either through CheckLogin or through FBholder.CheckLoginFB, depending on the
 * fb flag. Button handlers switch between the login and register panels and start the CheckLogin
 * or Register coroutines, which post form fields to the server and report failures through
 * ShowMessage. A successful CheckLogin copies the reply into the static User fields, saves the
 * credentials and loads the lobby scene asynchronously. ShowMessage is public so FBholder can
 * reuse the same message panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Login : MonoBehaviour
{
    public GameObject loading;
    public InputField username, password;
    public InputField registerUsername, registerPassword, registerConfPassword;
    public GameObject panelLogin, panelRegister, panelMessage;
    private FBholder fbLogin;
    public Text message;
    string getPassword;
    string getConfPassword;
    public GameObject panelQuit;

    private void Awake()
    {
        // Writes login 0 only when the key has never been set, leaving any saved value untouched.
        if (PlayerPrefs.HasKey("login"))
        {
        }
        else
        {
            PlayerPrefs.SetInt("login", 0);
        }
    }
    // Use this for initialization
    void Start()
    {
        fbLogin = GetComponent<FBholder>();
        password.inputType = InputField.InputType.Password;
        registerPassword.inputType = InputField.InputType.Password;
        registerConfPassword.inputType = InputField.InputType.Password;
        int remember = PlayerPrefs.GetInt("login");
        // An absent fb key reads as 0, so a remembered login without it is replayed with the
        // stored username and password.
        int fbR = PlayerPrefs.GetInt("fb");
        if (remember == 1)
        {
            if (fbR == 0)
            {
                string user = PlayerPrefs.GetString("username");
                string pass = PlayerPrefs.GetString("password");
                StartCoroutine(CheckLogin(user, pass));
            }
            else
            {
                string user = PlayerPrefs.GetString("username");
                // The coroutine runs on this component although the method belongs to FBholder,
                // and GetComponent finds FBholder only if it sits on the same GameObject.
                StartCoroutine(fbLogin.CheckLoginFB(user));
            }
        }

    }

    private void Update()
    {
        // Escape only opens the quit panel; ButtonQuit and ButtonCancelQUit decide what happens
        // next.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            panelQuit.SetActive(true);
        }
    }
    #region onClick

    public void OnClickLogin()
    {

        Sound.instance.click.Play();
        StartCoroutine(CheckLogin(username.text, password.text));

    }
    public void OnClickPanelRegister()
    {
        Sound.instance.click.Play();
        panelLogin.SetActive(false);
        panelRegister.SetActive(true);
    }
    public void OnClickRegister()
    {
        Sound.instance.click.Play();
        // An empty username or password is rejected before the confirmation is compared; after
        // that, only a mismatch blocks registration.
        if (registerPassword.text.Length < 1 || registerUsername.text.Length < 1)
        {
            ShowMessage("Username and Password minimum 1 character and maximum 17 character");
        }
        else if (registerPassword.text == registerConfPassword.text)
        {
            StartCoroutine(Register(registerUsername.text, registerPassword.text));

        }
        else
        {
            ShowMessage("password incorrect");
        }
    }

    public void OnClickClose()
    {
        Sound.instance.click.Play();
        panelMessage.SetActive(false);
    }
    public void OnClickBack()
    {
        Sound.instance.click.Play();
        panelLogin.SetActive(true);
        panelRegister.SetActive(false);
        username.text = string.Empty;
        password.text = string.Empty;
    }
    #endregion onClick

    IEnumerator CheckLogin(string username, string password)
    {
        string url = "https://game-server.example/php/Login.php";

        WWWForm form = new WWWForm();
        form.AddField("usernamePost", username);
        form.AddField("passwordPost", password);

        WWW getData = new WWW(url, form);
        yield return getData;

        // The request has already been sent even when a field is empty; this check only decides
        // what the user sees.
        if (username != "" && password != "")
        {

            // The server reports these two failures as plain text; any other reply must have at
            // least seven fields.
            if (getData.text.Trim() == "password incorrect" || getData.text.Trim() == "username not found")
            {
                ShowMessage(getData.text.Trim());
            }
            else if (getData.text.Trim().Split(';').Length < 7)
            {
                ShowMessage(getData.error ?? getData.text.Trim());
            }
            else
            {

                // Field 0 is skipped and fields 1 to 6 are username, nickname, duit, menang, kalah
                // and gems. The username comes from the reply, while the password is the one
                // typed. For example, "ok;ann;Ann;500;1;0;2" sets username ann and gems 2.
                string[] userData = getData.text.Trim().Split(';');

                User.username = userData[1];
                User.nickname = userData[2];
                User.password = password;
                User.duit = userData[3];
                User.menang = userData[4];
                User.kalah = userData[5];
                User.gems = userData[6];
                PlayerPrefs.SetString("username", User.username);
                // Saving the password together with fb 0 is what lets Start replay this login on
                // the next launch.
                PlayerPrefs.SetString("password", User.password);
                PlayerPrefs.SetInt("login", 1);
                PlayerPrefs.SetInt("fb", 0);

                loading.SetActive(true);
                SceneManager.LoadSceneAsync("lobby");
            }
        }
        else
        {
            ShowMessage("Enter username and password");
        }
    }

    public void ShowMessage(string msg)
    {
        panelMessage.SetActive(true);
        message.text = msg;
    }

    IEnumerator Register(string username, string password)
    {

        
            // The names BOT and BOT1 to BOT3 are refused locally, with the same message as a taken
            // name, without contacting the server.
            if (username != "BOT" && username != "BOT1" && username != "BOT2" && username != "BOT3")
            {
                string url = "https://game-server.example/php/Register.php";

                WWWForm form = new WWWForm();
                form.AddField("usernamePost", username);
                form.AddField("passwordPost", password);

                WWW getData = new WWW(url, form);
                yield return getData;

                // Success means no network error and a reply other than the taken-name text; the
                // register form is then cleared and the login panel shown again.
                if (getData.error == null && getData.text.Trim() != "username already taken")
                {
                    panelLogin.SetActive(true);
                    panelRegister.SetActive(false);
                    registerUsername.text = string.Empty;
                    registerPassword.text = string.Empty;
                    registerConfPassword.text = string.Empty;

                }
                else
                {
                    ShowMessage(getData.error ?? getData.text); //TAMPILKAN PANEL MESSAGE 
                }
            }
            else
            {
                ShowMessage("Username Already Taken");
            }
        
    }

    public void ButtonQuit()
    {
        
        Application.Quit();
    }
    public void ButtonCancelQUit()
    {
        panelQuit.SetActive(false);
    }
}
