// Stand-in for the Unity engine: art assets, which are blank placeholders here.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; } = 1;
        public int height { get; protected set; } = 1;
    }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        internal Texture2D() { }

        /// <summary>Takes the image file's bytes (the picture itself stays blank); false when there are none.</summary>
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }

        public void Compress(bool highQuality) { }

        public void Apply(bool updateMipmaps) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }
}
