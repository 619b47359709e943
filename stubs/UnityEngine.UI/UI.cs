// Stand-in for UnityEngine.UI: plain fields (own code).
namespace UnityEngine.UI
{
    // A UI graphic; adding one gives the object a RectTransform.
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}
