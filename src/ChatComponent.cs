/*
 * Lays out one chat bubble every frame. The highlight is sized to fit the text. The from flag then
 * pins the bubble to the right edge with the second colour, or to the left edge with the first
 * colour. Both sides use the vertical offset posY that ChatRoom assigns.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatComponent : MonoBehaviour
{
    public bool from;
    public float posX,posY;
    public Image thisHighlight;
    public Image highlight;
    public Image highlight2;
    public Text text;
    private RectTransform chatRectTransform;

    void Start()
    {
        chatRectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // The width follows the text plus 5 units of padding, and the height is copied from the
        // template highlight, so the bubble resizes as soon as the text changes.
        thisHighlight.rectTransform.sizeDelta =
            new Vector2(text.rectTransform.sizeDelta.x + 5, highlight.rectTransform.sizeDelta.y);
        if (from)
        {
            text.alignment = TextAnchor.MiddleRight;
            chatRectTransform.anchorMax = new Vector2(1, 0.5f);
            chatRectTransform.anchorMin = new Vector2(1, 0.5f);
            chatRectTransform.localPosition = new Vector3(371,posY,0);
            // Shifts the highlight left by its own width so it extends leftward from the
            // right-anchored point.
            thisHighlight.rectTransform.localPosition =
                new Vector3( -thisHighlight.rectTransform.sizeDelta.x, 0, 0);
            thisHighlight.color = highlight2.color;
        }
        else
        {
            chatRectTransform.anchorMax = new Vector2(0, 0.5f);
            chatRectTransform.anchorMin = new Vector2(0, 0.5f);
            chatRectTransform.localPosition = new Vector3(6,posY,0);
            text.alignment = TextAnchor.MiddleLeft;
            thisHighlight.rectTransform.localPosition = new Vector3(0, 0, 0);
            thisHighlight.color = highlight.color;
        }
    }
}
