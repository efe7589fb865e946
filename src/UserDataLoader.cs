using UnityEngine;
using UnityEngine.UI;

public class UserDataLoader : MonoBehaviour
{
    public Text name, duit, menang, kalah, gems;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Copied every frame, so changes to User show without any event.
        name.text = User.nickname;
        duit.text = User.duit;
        gems.text = User.gems;
    }
}
