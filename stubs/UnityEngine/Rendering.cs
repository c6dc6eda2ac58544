// Stand-in for the Unity engine's rendering side: renderers, sprites, textures, materials, cameras,
// particles and the animator. Nothing is drawn; what the game reads back is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum SpriteMaskInteraction
    {
        VisibleInsideMask
    }

    public class Material : Object
    {
        [NonSerialized] Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        internal Material() { }

        /// <summary>An unset float reads 0.</summary>
        public float GetFloat(string property) { return floats.TryGetValue(property, out float v) ? v : 0f; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public void SetColor(string property, Color value) { colors[property] = value; }
    }

    public class Renderer : Component
    {
        internal static readonly Material defaultMaterial = new Material { name = "Default" };

        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        Material m_Shared = defaultMaterial;
        bool ownMaterial;

        public Material sharedMaterial { get { return m_Shared; } set { m_Shared = value; ownMaterial = false; } }

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    m_Shared = new Material(m_Shared);
                    ownMaterial = true;
                }
                return m_Shared;
            }
            set { sharedMaterial = value; }
        }

        internal virtual Vector2 LocalSize() { return Vector2.zero; }

        public Bounds bounds
        {
            get
            {
                Affine world = transform.World;
                Vector2 h = LocalSize() / 2f;
                Bounds b = new Bounds(world.Point(-h), Vector3.zero);
                b.Encapsulate(world.Point(h));
                b.Encapsulate(world.Point(new Vector2(h.x, -h.y)));
                b.Encapsulate(world.Point(new Vector2(-h.x, h.y)));
                return b;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public SpriteMaskInteraction maskInteraction;
        Vector2 m_Size;
        bool sizeSet;

        /// <summary>The drawn size: set by the game, or else the sprite's own.</summary>
        public Vector2 size
        {
            get { return sizeSet ? m_Size : (sprite ? sprite.Size : Vector2.zero); }
            set { m_Size = value; sizeSet = true; }
        }

        internal override Vector2 LocalSize() { return size; }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the camera's picture: blank pixels, since nothing is drawn.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }

        /// <summary>A real PNG of the texture's size with blank pixels.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Takes the size from PNG data; false when it isn't a PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the first four signature bytes are checked and only the size is read, with no
            // pixels decoded. Unity's LoadImage also accepts JPG data, which returns false here.
            if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            BigEndian(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            BigEndian(b, 8 + data.Length, (int)~crc);
            s.Write(b, 0, b.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        internal Vector2 Size { get { return new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // The pivot is dropped, so Renderer.bounds centres the sprite on its transform,
            // whereas Unity places the sprite by its pivot.
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>Draws nothing: the target keeps blank pixels.</summary>
        public void Render() { }
    }

    public class ParticleSystem : Component
    {
        internal Color startColor = Color.white;

        public MainModule main { get { return new MainModule(this); } }

        /// <summary>
        /// These do nothing: no particle is made, unlike Unity, where they start, stop and emit
        /// particles.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Emit(int count) { }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                // Only the single colour is kept. A gradient or two-colour MinMaxGradient, which
                // Unity would store whole, is cut down to its color field.
                set { system.startColor = value.color; }
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
        }
    }

    /// <summary>
    /// Keeps its parameters. The scene can give it clip events: a trigger plays its clip, whose events
    /// send their messages to this object after their delays; the row under "" plays when it first runs.
    /// An event may belong to the clip the trigger leads to while a bool parameter holds a value.
    /// </summary>
    public class Animator : Behaviour
    {
        Dictionary<string, List<(float delay, string message, string flag, bool value)>> clipEvents = new Dictionary<string, List<(float, string, string, bool)>>();
        [NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>Adds an event to the clip that the trigger plays.</summary>
        public void AddClipEvent(string trigger, float delay, string message) { AddClipEvent(trigger, delay, message, null, false); }

        /// <summary>Adds an event to the clip that the trigger plays while the bool parameter flag holds value.</summary>
        public void AddClipEvent(string trigger, float delay, string message, string flag, bool value)
        {
            if (!clipEvents.ContainsKey(trigger)) clipEvents[trigger] = new List<(float, string, string, bool)>();
            clipEvents[trigger].Add((delay, message, flag, value));
        }

        public void SetTrigger(string name)
        {
            // The trigger stays true until ResetTrigger, whereas Unity clears a trigger once a
            // transition consumes it. While the animator is not active and enabled, the clip is
            // not played.
            parameters[name] = true;
            if (isActiveAndEnabled) Play(name);
        }

        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }

        internal override void EngineStart() { Play(""); }

        void Play(string clip)
        {
            if (!clipEvents.TryGetValue(clip, out List<(float delay, string message, string flag, bool value)> events)) return;
            foreach (var e in events) if (e.flag == null || GetBool(e.flag) == e.value) Engine.SendLater(gameObject, e.message, e.delay);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Sorts a hierarchy's renderers together; nothing is drawn, so it only marks them.</summary>
    public class SortingGroup : Behaviour
    {
    }
}
