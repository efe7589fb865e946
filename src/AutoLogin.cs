using UnityEngine;
using Firebase.Database;

/// <summary>
/// Empty component; attaching it adds no behaviour to the scene.
/// </summary>
public class AutoLogin : MonoBehaviour
{
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
