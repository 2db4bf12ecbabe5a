// Engine stand-in: a text asset, as Resources.Load returns a text file.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            name = string.Empty;
            this.text = text;
        }

        public string text { get; }
    }
}
