// Stand-in for the Unity engine: sprites, renderers, sound and the UI components the scripts use.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Texture2D : Object { }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Unity's Sprite.Create cuts a sprite from the given rect of the texture, with the given
        /// pivot; this stub ignores all three arguments and returns a sprite named "texture".
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite("texture");
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
        public bool enabled = true;
        public Color color = new Color(1, 1, 1);

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            var s = (SpriteRenderer)source;
            sprite = s.sprite;
            sortingOrder = s.sortingOrder;
            enabled = s.enabled;
            color = s.color;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public int playCount;

        /// <summary>
        /// Play here only counts calls in playCount, where Unity's Play starts the clip sounding.
        /// </summary>
        public void Play()
        {
            playCount++;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1);
        public RectTransform rectTransform { get { return gameObject.transform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment;

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            var t = (Text)source;
            text = t.text;
            alignment = t.alignment;
            color = t.color;
            isEnabled = t.isEnabled;
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            var i = (Image)source;
            sprite = i.sprite;
            color = i.color;
            isEnabled = i.isEnabled;
        }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            interactable = ((Button)source).interactable;
        }

        // A click as the pointer makes it: a button that is not interactable ignores it.
        public void Click()
        {
            if (interactable && enabled) onClick.Invoke();
        }
    }

    public class InputField : Behaviour
    {
        public enum InputType { Standard, AutoCorrect, Password }

        public string text = "";
        public InputType inputType;
        public int characterLimit;

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            var f = (InputField)source;
            text = f.text;
            inputType = f.inputType;
            characterLimit = f.characterLimit;
        }

        // Typing into the field, as the keyboard does: the character limit cuts the text.
        public void Type(string typed)
        {
            text = characterLimit > 0 && typed.Length > characterLimit ? typed.Substring(0, characterLimit) : typed;
        }
    }

    public class Scrollbar : Behaviour
    {
        /// <summary>
        /// Unity clamps a scrollbar's value to 0..1; this field takes any float.
        /// </summary>
        public float value;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public class PointerEventData { }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
