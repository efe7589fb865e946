/*
 * Singleton holding the click and slide audio sources from its first two children. Awake writes a
 * "mute" PlayerPrefs value of 0 when none exists. Update reapplies that value every frame, giving
 * volume 1 when it is 0 and silence otherwise.
 */
using UnityEngine;

public class Sound : MonoBehaviour
{
    public static Sound instance;
    [HideInInspector]
    public AudioSource click;
    [HideInInspector]
    public AudioSource slide;

    void Awake()
    {
        instance = this;

        click = transform.GetChild(0).GetComponent<AudioSource>();
        slide = transform.GetChild(1).GetComponent<AudioSource>();
        if (PlayerPrefs.HasKey("mute"))
        {

        }
        else{
            PlayerPrefs.SetInt("mute", 0);
        }
    }

    void Update()
    {
        int mute = PlayerPrefs.GetInt("mute");
        if (mute == 0)
        {
            click.volume = 1;
            slide.volume = 1;
        }
        else
        {
            slide.volume = 0;
            click.volume = 0;
        }
    }


}
