// Stand-in for Unity's engine services (rendering, physics, audio, input, time, screen, GUI):
// plain objects that keep what they are given, so the mod's code runs without the engine.
// The physics steps each non-kinematic Rigidbody under gravity and drag, without collisions.
// Time, Input, Cursor and Screen are set by whoever drives the frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader
    {
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new();
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new() { ["_Color"] = Color.white };
        public Material(Shader shader) { }
        public Color color { get => _colors["_Color"]; set => _colors["_Color"] = value; }
        public bool HasProperty(string name) => _colors.ContainsKey(name);
        public void SetColor(string name, Color value) => _colors[name] = value;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
    }

    public sealed class MeshFilter : Component { public Mesh? sharedMesh { get; set; } }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = Array.Empty<Material>();
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public class Collider : Component
    {
        /// <summary>
        /// Every collider but BoxCollider misses in this stub, so a SphereCollider never reports a
        /// hit, unlike Unity, where each collider type answers Raycast.
        /// </summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = default; return false; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = new(1, 1, 1);

        /// <summary>The slab test in the box's own space, where it is axis-aligned.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float near = 0f, far = maxDistance;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            for (var i = 0; i < 3; i++)
            {
                if (MathF.Abs(ds[i]) < 1e-7f) { if (MathF.Abs(os[i]) > hs[i]) return false; continue; }
                var a = (-hs[i] - os[i]) / ds[i];
                var b = (hs[i] - os[i]) / ds[i];
                near = MathF.Max(near, MathF.Min(a, b));
                far = MathF.Min(far, MathF.Max(a, b));
                if (near > far) return false;
            }
            hit = new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = this };
            return true;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public PhysicMaterial? material { get; set; }
    }

    public sealed class PhysicMaterial : Object
    {
        public PhysicMaterial(string name) { this.name = name; }
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; }
        public float staticFriction { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public enum PhysicMaterialCombine { Average }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic }

    public sealed class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> All = new();
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        internal override void Added() => All.Add(this);
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new(0, -9.81f, 0);

        /// <summary>Moves every live non-kinematic body one step under gravity and drag.</summary>
        public static void Simulate(float step)
        {
            Rigidbody.All.RemoveAll(b => b.Destroyed || b.gameObject.Destroyed);
            // Bodies here move under gravity and drag only, with no collisions and no spin from
            // angularVelocity, unlike Unity's physics.
            foreach (var b in Rigidbody.All.Where(b => !b.isKinematic))
            {
                b.velocity = (b.velocity + gravity * step) * MathF.Max(0f, 1f - b.drag * step);
                b.transform.position += b.velocity * step;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// These can be set here so the frame driver can advance the clock, unlike Unity, where
        /// they are read-only and the engine sets them.
        /// </summary>
        public static float time { get; set; }
        public static float unscaledTime { get; set; }
        public static float deltaTime { get; set; } = 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor { public static bool visible { get; set; } }

    public enum KeyCode { None, E, X }

    /// <summary>Keys and buttons that went down this frame; the driver fills and clears them.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> KeysDown = new();
        public static readonly HashSet<int> ButtonsDown = new();
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => ButtonsDown.Contains(button);
    }

    public sealed class AudioClip : Object
    {
        float[] _data = Array.Empty<float>();
        public int samples { get; private init; }
        public int channels { get; private init; }
        public int frequency { get; private init; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

        public bool SetData(Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float> data, int offsetSamples)
        {
            var src = data.ToArray();
            if (offsetSamples < 0 || offsetSamples * channels + src.Length > _data.Length) return false;
            src.CopyTo(_data, offsetSamples * channels);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>The clips played so far, by name, with their volume; a stand-in's record of what was heard.</summary>
        public static readonly List<(string Clip, float Volume)> Played = new();
        /// <summary>
        /// Only the clip's name and volume are recorded and the position is ignored, unlike Unity,
        /// which creates a temporary GameObject with an AudioSource that plays the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => Played.Add((clip.name, volume));
    }

    public class Texture : Object { }
    public sealed class Texture2D : Texture { public static Texture2D whiteTexture { get; } = new(); }

    public enum FontStyle { Normal, Bold }

    public sealed class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
    }

    /// <summary>Immediate-mode GUI; the stand-in keeps this frame's texts so they can be read back.</summary>
    public static class GUI
    {
        public static readonly List<string> Labels = new();
        public static int Fills { get; set; }
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect position, Texture image) => Fills++;
        /// <summary>
        /// Records the text and ignores the rect and style, so nothing is drawn, unlike Unity.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
