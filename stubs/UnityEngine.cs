// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement):
// only the members that the game's scripts call, done in the plainest way. No renderer, no
// physics, no sound device: positions, colours, texts and sounds are kept as values that the
// host program prints. Engine.cs is the host's side (scenes, frames, messages, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object {
        internal bool destroyed;

        public string name { get; set; }

        public static void DontDestroyOnLoad(GameObject target) {
            target.keptOnLoad = true;
        }

        // As in the engine, an object that was destroyed compares equal to null.
        public static bool operator ==(Object a, Object b) {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject {
            get { return this; }
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            MonoBehaviour[] behaviours = Behaviours().ToArray();
            bool[] wasActive = behaviours.Select(b => b.gameObject.activeInHierarchy).ToArray();
            activeSelf = value;
            for (int i = 0; i < behaviours.Length; i++) {
                if (behaviours[i].gameObject.activeInHierarchy != wasActive[i]) {
                    Engine.Activate(behaviours[i], !wasActive[i]);
                }
            }
        }

        internal IEnumerable<MonoBehaviour> Behaviours() {
            return components.OfType<MonoBehaviour>()
                .Concat(transform.children.SelectMany(child => child.gameObject.Behaviours()));
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) {
                Engine.Added(behaviour);
            }
            return component;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }
    }

    // World position = parent's world position + local position. The game reads only heights,
    // so a rotation is kept but does not turn the positions below it.
    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get; private set; }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent) {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = world;
            }
        }

        public void Rotate(Vector3 axis, float angle) {
            rotation.eulerAngles = rotation.eulerAngles + axis * angle;
        }

        // A copy, so that a caller may re-parent the children while it walks them.
        public IEnumerator GetEnumerator() {
            return children.ToArray().GetEnumerator();
        }
    }

    public class MonoBehaviour : Component {
        internal bool awoken;
        internal bool started;

        // Runs the named IEnumerator method (private ones too) with its one argument, as it is.
        public void StartCoroutine(string methodName, object value = null) {
            var method = GetType().GetMethod(methodName, Engine.AnyInstance);
            object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
            Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, args));
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame { }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Quaternion {
        public Vector3 eulerAngles;

        public static Quaternion identity { get { return new Quaternion(); } }

        public static Quaternion Euler(float x, float y, float z) {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1); } }

        public static Color Lerp(Color from, Color to, float t) {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public static class Mathf {
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public static class Random {
        private static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        public static int Range(int min, int max) {
            return random.Next(min, max);
        }

        /// <summary>
        /// Unlike Unity, whose float Range can return `max` itself, this stub never does, since
        /// `NextDouble` stays below 1.
        /// </summary>
        public static float Range(float min, float max) {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { Escape }

    public static class Input {
        public static bool GetKeyDown(KeyCode key) {
            return Engine.keysDown.Contains(key);
        }
    }

    public class Animator : Component {
        public readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name) {
            triggers.Add(name);
        }
    }

    public class Material {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Color color {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) {
            colors[name] = value;
        }

        public Color GetColor(string name) {
            return colors.TryGetValue(name, out Color value) ? value : Color.white;
        }
    }

    // Each renderer has a material of its own.
    public class MeshRenderer : Component {
        public Material material { get; } = new Material();

        /// <summary>
        /// Unlike Unity, this gives the same per-renderer material as `material`. In Unity,
        /// `sharedMaterial` is the asset that other renderers may share, and `material` hands out a
        /// separate copy.
        /// </summary>
        public Material sharedMaterial {
            get { return material; }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = true;
            Debug.Log("sound: " + clip.name + " plays from the start");
        }

        public void Pause() {
            isPlaying = false;
            Debug.Log("sound: " + clip.name + " paused");
        }

        public void UnPause() {
            isPlaying = true;
            Debug.Log("sound: " + clip.name + " goes on");
        }

        public void Stop() {
            if (isPlaying) {
                Debug.Log("sound: " + clip.name + " stopped");
            }
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip effect) {
            Debug.Log("sound: " + effect.name);
        }
    }

    // There are no asset files here: each load gives a blank placeholder named after its path.
    public static class Resources {
        public static T Load<T>(string path) where T : Object, new() {
            return new T { name = path };
        }
    }

    // Kept in memory for the run of the program.
    public static class PlayerPrefs {
        private static readonly Dictionary<string, int> values = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) {
            return values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value) {
            values[key] = value;
        }

        /// <summary>
        /// This stub's Save does nothing, whereas Unity writes the values to disk so they outlast
        /// the run.
        /// </summary>
        public static void Save() { }

        public static void DeleteAll() {
            values.Clear();
        }
    }

    public static class Application {
        public static void Quit() {
            Debug.Log("application: quit");
            Engine.QuitRequested = true;
        }
    }

    // No renderer: the picture is only named.
    public static class ScreenCapture {
        public static void CaptureScreenshot(string filename) {
            Debug.Log("screenshot: " + filename);
        }
    }

    // What the stand-ins print, kept until the host reads it.
    public static class Debug {
        public static readonly List<string> Logged = new List<string>();

        public static void Log(string message) {
            Logged.Add(message);
        }
    }
}

namespace UnityEngine.UI {

    public class Text : Component {
        public string text;
    }

    public class Image : Component {
        public Sprite sprite;
    }

    public class Sprite : Object { }
}

namespace UnityEngine.SceneManagement {

    public static class SceneManager {
        // Loaded at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) {
            Engine.sceneToLoad = sceneBuildIndex;
        }
    }
}
