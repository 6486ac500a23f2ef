// Stand-in for Unity's UnityEngine.UI components (Button, Toggle, Image, RawImage); not the real engine.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>No pointer reaches UI here: a click is onClick.Invoke().</summary>
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class RawImage : MonoBehaviour
    {
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }
}
