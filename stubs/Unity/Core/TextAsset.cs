// Stand-in for the engine's TextAsset (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    /// <summary>A text file imported as an asset.</summary>
    public class TextAsset : Object
    {
        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
