// Stand-in for UnityEngine's Sprite: a blank placeholder with a name and a size in pixels.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>Host factory: a blank sprite of width × height pixels.</summary>
        public static Sprite Create(string name, float width, float height, float pixelsPerUnit = 100f)
            => new Sprite { name = name, rect = new Rect(0, 0, width, height), pixelsPerUnit = pixelsPerUnit };
    }
}
