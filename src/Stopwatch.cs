using UnityEngine;
using UnityEngine.UI;

public class Stopwatch : MonoBehaviour
{
    public float time;
    public float maxTime;
    private Text text;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        //sisa detik
        text.text = (maxTime - time).ToString();
    }
}
