// Stand-in for Unity: renderers, materials, textures, asset loading and the main camera. Nothing is
// drawn; each holds the state the project sets and reads.
using System;
using System.Buffers.Binary;
using System.IO;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material mMaterial;

        /// <summary>
        /// Each renderer has its own material (white until changed), clones included.
        /// </summary>
        public Material material
        {
            get => mMaterial ??= new Material();
            set => mMaterial = value;
        }

        internal override Component CloneTo(GameObject gameObject)
        {
            var copy = (Renderer)base.CloneTo(gameObject);
            copy.mMaterial = mMaterial == null ? null : new Material(mMaterial);
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads Resources/&lt;path&gt;.png beside the program as a Texture2D; null when the file is
        /// absent or T is not a texture.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D)) || !File.Exists(file))
            {
                return null;
            }
            // A PNG's header chunk holds the width and height as big-endian ints at bytes 16 and 20.
            byte[] png = File.ReadAllBytes(file);
            var texture = new Texture2D(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)),
                BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
            texture.name = Path.GetFileName(path);
            return texture as T;
        }
    }

    /// <summary>
    /// An orthographic camera; Camera.main is the camera made last (there are no tags here).
    /// </summary>
    public class Camera : Component
    {
        public Camera()
        {
            main = this;
        }

        public static Camera main { get; private set; }
        public float orthographicSize { get; set; } = 5;

        /// <summary>
        /// Maps a screen pixel to the world: the screen spans orthographicSize each way from the
        /// camera's centre vertically (scaled by the aspect horizontally), z is the distance ahead.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width * 2 - 1) * halfWidth,
                (position.y / Screen.height * 2 - 1) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Canvas : Component
    {
        /// <summary>
        /// Layout is not modelled, so there is nothing to bring up to date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
