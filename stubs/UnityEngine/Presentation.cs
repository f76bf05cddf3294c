// Stand-in for the Unity engine (UnityEngine): rendering, lighting, animation, cursor and application types.
// Nothing is drawn; each keeps the values it is given, with getters so the host can print them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Here a Material can be created with no arguments, whereas Unity's Material constructor needs
    /// a Shader or another Material.
    /// </summary>
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.clear;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0;
    }

    public sealed class Shader : Object
    {
        static readonly HashSet<string> keywords = new HashSet<string>();

        public static void EnableKeyword(string keyword) { lock (keywords) keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (keywords) keywords.Remove(keyword); }
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = Color.gray;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
    }

    /// <summary>
    /// Has no members here, not even Camera.main or any projection settings, which Unity's Camera
    /// provides.
    /// </summary>
    public class Camera : Behaviour { }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static event Action quitting;
        public static bool isQuitting { get; private set; }
        // The example host is a player, never the editor.
        public static bool isEditor => false;

        /// <summary>
        /// Raises quitting and sets isQuitting; the host decides when to stop.
        /// </summary>
        public static void Quit()
        {
            isQuitting = true;
            quitting?.Invoke();
        }
    }

    public static class GUIUtility
    {
        static volatile string copyBuffer = "";

        /// <summary>
        /// An in-process clipboard.
        /// </summary>
        public static string systemCopyBuffer { get => copyBuffer; set => copyBuffer = value ?? ""; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Renderer : Component { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        /// <summary>
        /// Sets the first positionCount positions.
        /// </summary>
        public void SetPositions(Vector3[] positions) =>
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class ParticleSystem : Component
    {
        MinMaxGradient lifetimeColor = new MinMaxGradient(new Gradient());
        MinMaxCurve emissionRate = new MinMaxCurve(10);

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient { get; set; }
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        /// <summary>
        /// A handle: setting its members changes the system.
        /// </summary>
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient color { get => system.lifetimeColor; set => system.lifetimeColor = value; }
        }

        /// <summary>
        /// A handle: setting its members changes the system.
        /// </summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get => system.emissionRate; set => system.emissionRate = value; }
        }
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object { }

    /// <summary>
    /// Keeps its parameters. A trigger is a bool that SetTrigger sets and ResetTrigger clears, so GetBool reads it.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>
        /// Any parameter name is accepted and stored here, whereas Unity's Animator knows only its
        /// controller's parameters and warns about others.
        /// </summary>
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetInteger(string name, int value) => ints[name] = value;
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        public int GetInteger(string name) => ints.TryGetValue(name, out int i) ? i : 0;
    }
}
