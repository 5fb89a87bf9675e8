// A plain stand-in for Unity's rendering, sound, UI and 2D light components, not the real engine:
// they keep their values, nothing is drawn, and a UI text or a sound is printed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Orthographic, on a 1280 x 720 screen with (0, 0) at the bottom left.
    /// </summary>
    public class Camera : Component
    {
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            var unitsPerPixel = 2 * orthographicSize / 720;
            var at = transform.position;
            return new(at.x + (point.x - 640) * unitsPerPixel, at.y + (point.y - 360) * unitsPerPixel, at.z + point.z);
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
        private readonly MaterialPropertyBlock properties = new();

        public void GetPropertyBlock(MaterialPropertyBlock block) => block.CopyFrom(properties);

        public void SetPropertyBlock(MaterialPropertyBlock block) => properties.CopyFrom(block);
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetTexture(string name, Texture2D value) => values[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public Color GetColor(string name) => Get<Color>(name);
        public Texture2D GetTexture(string name) => Get<Texture2D>(name);

        private T Get<T>(string name) => values.TryGetValue(name, out var value) ? (T)value : default;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector2> vectors = new();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            vectors = new(source.vectors);
        }

        public void SetVector(string name, Vector2 value) => vectors[name] = value;
        public Vector2 GetVector(string name) => vectors.TryGetValue(name, out var value) ? value : default;
    }

    public class Sprite : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Prints what a player would hear.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound " + clip.name);
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        private string shown = "";

        /// <summary>
        /// A new text is printed as what a player would see.
        /// </summary>
        public string text
        {
            get => shown;
            set
            {
                if (shown == value) return;
                shown = value;
                Console.WriteLine($"{name}: {value}");
            }
        }
    }

    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Material material;

        /// <summary>
        /// Nothing is drawn, so there is no size to fit to the sprite.
        /// </summary>
        public void SetNativeSize()
        {
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Component
    {
        public float intensity = 1;
    }
}
