// Stand-in for Unity's rendering types (textures, sprites, renderers, materials, cameras, canvases, SortingGroup),
// written from the game's calls: they hold what is set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        // The part rect of the texture (in pixels), pivot given in fractions of rect.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite _sprite;

        // Setting a sprite gives the renderer its size in world units; the size can then be changed (tiled sprites).
        public Sprite sprite
        {
            get { return _sprite; }
            set
            {
                _sprite = value;
                if (value != null && value.pixelsPerUnit > 0f) size = value.rect.size / value.pixelsPerUnit;
            }
        }

        public Vector2 size { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        Shader() { }

        // The same id for the same property name during the run.
        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> _properties = new Dictionary<int, object>();

        Material() { }

        public void SetFloat(int nameID, float value) { _properties[nameID] = value; }
        public void SetInt(int nameID, int value) { _properties[nameID] = value; }
        public void SetColor(int nameID, Color value) { _properties[nameID] = value; }
        public void SetVectorArray(int nameID, Vector4[] values) { _properties[nameID] = (Vector4[])values.Clone(); }
    }

    public static class Graphics
    {
        // Would draw source into dest (null: the screen), through the material if given; draws nothing.
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class Camera : Behaviour
    {
        float? _aspect;

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float orthographicSize { get; set; } = 5f;

        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

        // Width over height of the view, unless set.
        public float aspect
        {
            get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; }
        }

        // Orthographic: (0, 0) at the bottom left of the view, (1, 1) at the top right; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        float _alpha = 1f;

        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
