/*
 * Exposes a search input field; both of its methods have empty bodies.
 */
using System.Net.Mail;
using UnityEngine;
using UnityEngine.UI;

public class FindFriend : MonoBehaviour
{
    public InputField searchBox;
    void Start()
    {
    }

    void Search()
    {
        
    }
}
