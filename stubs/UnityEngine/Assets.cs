// Stands in for UnityEngine's asset classes (Sprite, AudioClip, Material, Mesh, CombineInstance, Texture, Texture2D,
// RenderTexture): blank placeholders that hold what the code sets. Nothing is drawn or played; a render texture
// counts its device memory in Texture.currentTextureMemory from its first use to its Release.
namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public bool SetPass(int pass) { return true; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public void CombineMeshes(CombineInstance[] combine)
        {
            var all = new System.Collections.Generic.List<Vector3>();
            foreach (CombineInstance c in combine)
                if (c.mesh != null)
                    foreach (Vector3 v in c.mesh.vertices) all.Add(c.transform.MultiplyPoint3x4(v));
            vertices = all.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Texture : Object
    {
        // Bytes of device memory that textures now hold (render textures here).
        public static ulong currentTextureMemory { get; internal set; }
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public byte[] EncodeToJPG(int quality) { return new byte[width * height * 3]; } // its blank pixels, unencoded
    }

    public class RenderTexture : Texture
    {
        static RenderTexture _active;
        bool created;

        public static RenderTexture active
        {
            get { return _active; }
            set { _active = value; if (value != null && !value.created) { value.created = true; currentTextureMemory += value.Bytes; } }
        }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { if (created) { created = false; currentTextureMemory -= Bytes; } }
        ulong Bytes { get { return (ulong)(width * height * 4); } }
    }
}
