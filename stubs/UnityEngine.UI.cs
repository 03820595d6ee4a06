// Stand-in for Unity's UI components: they only hold what a player would see.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Color color;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}
