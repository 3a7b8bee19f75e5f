// Stand-in for the Unity engine's player loop, the host program's side of it: builds a scene
// with the builder given for it, runs frames (Start, Update, tweens, coroutines, end of frame,
// a pending scene load), calls the messages by name as the engine does, takes key presses and
// the app's pause and resume.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {

    public static class Engine {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private class Routine {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int resumeFrame;
            public double resumeAt;
            public bool endOfFrame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static int? sceneToLoad;
        private static HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        private static readonly List<MonoBehaviour> waitingForScene = new List<MonoBehaviour>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static Action[] sceneBuilders;
        private static bool building;
        private static int frame;
        private static double now;

        public static bool QuitRequested { get; internal set; }

        public static int Scene { get; private set; } = -1;

        // Starts afresh: every object goes, the saved settings too, and the scene is built.
        public static void Open(Action[] builders, int scene) {
            Destroy(objects.ToArray());
            // Saved settings are wiped on each Open, so every run starts as a first launch, unlike
            // Unity, where PlayerPrefs persist between launches.
            PlayerPrefs.DeleteAll();
            Debug.Logged.Clear();
            LeanTween.tweens.Clear();
            QuitRequested = false;
            keysPressed.Clear();
            sceneToLoad = null;
            frame = 0;
            now = 0;
            sceneBuilders = builders;
            Load(scene);
        }

        public static void Frame(float deltaTime) {
            frame++;
            now += deltaTime;
            Time.deltaTime = deltaTime;
            keysDown = keysPressed;
            keysPressed = new HashSet<KeyCode>();

            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour behaviour in live.Where(b => !b.started)) {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in live.Where(b => b.gameObject.activeInHierarchy)) {
                Send(behaviour, "Update");
            }
            LeanTween.Advance(deltaTime);
            foreach (Routine routine in routines.ToArray()) {
                if (!routine.endOfFrame && frame >= routine.resumeFrame && now + 1e-6 >= routine.resumeAt) {
                    Step(routine);
                }
            }
            foreach (Routine routine in routines.Where(r => r.endOfFrame).ToArray()) {
                Step(routine);
            }
            if (sceneToLoad != null) {
                int scene = sceneToLoad.Value;
                sceneToLoad = null;
                Load(scene);
            }
        }

        // Input.GetKeyDown answers true for this key in the next frame.
        public static void Press(KeyCode key) {
            keysPressed.Add(key);
        }

        public static void PauseApp(bool paused) {
            foreach (MonoBehaviour behaviour in LiveBehaviours()) {
                Send(behaviour, "OnApplicationPause", paused);
            }
        }

        // The first active object of that name, else the first inactive one.
        public static GameObject Find(string name) {
            return objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy) ?? objects.FirstOrDefault(o => o.name == name);
        }

        private static void Load(int scene) {
            Destroy(objects.Where(o => !o.keptOnLoad).ToArray());
            Scene = scene;
            building = true;
            sceneBuilders[scene]();
            building = false;
            foreach (MonoBehaviour behaviour in waitingForScene.Where(b => b.gameObject.activeInHierarchy)) {
                Activate(behaviour, true);
            }
            waitingForScene.Clear();
        }

        /// <summary>
        /// Destroyed objects get only OnDisable here, not OnDestroy, unlike Unity, which also sends
        /// OnDestroy to components that were awoken.
        /// </summary>
        private static void Destroy(GameObject[] doomed) {
            foreach (GameObject gameObject in doomed.Where(o => o.activeInHierarchy)) {
                foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().Where(b => b.awoken)) {
                    Send(behaviour, "OnDisable");
                }
            }
            foreach (GameObject gameObject in doomed) {
                gameObject.destroyed = true;
                gameObject.components.ForEach(c => c.destroyed = true);
                objects.Remove(gameObject);
            }
        }

        private static List<MonoBehaviour> LiveBehaviours() {
            return objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>())
                .Where(b => b.awoken).ToList();
        }

        // A component made while a scene is built wakes once the builder has set its fields.
        internal static void Added(MonoBehaviour behaviour) {
            if (building) {
                waitingForScene.Add(behaviour);
            } else if (behaviour.gameObject.activeInHierarchy) {
                Activate(behaviour, true);
            }
        }

        internal static void Activate(MonoBehaviour behaviour, bool active) {
            if (!behaviour.awoken) {
                if (!active || building) {
                    return;
                }
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            Send(behaviour, active ? "OnEnable" : "OnDisable");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
        }

        // Runs a coroutine up to its next yield; it ends with its object.
        private static void Step(Routine routine) {
            if (routine.owner == null || !routine.owner.gameObject.activeInHierarchy || !routine.body.MoveNext()) {
                routines.Remove(routine);
                return;
            }
            object wait = routine.body.Current;
            routine.endOfFrame = wait is WaitForEndOfFrame;
            routine.resumeFrame = frame + 1;
            routine.resumeAt = wait is WaitForSeconds seconds ? now + seconds.seconds : 0;
        }

        private static void Send(MonoBehaviour behaviour, string message, params object[] args) {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method)) {
                method = messages[(type, message)] = type.GetMethod(message, AnyInstance);
            }
            try {
                method?.Invoke(behaviour, args.Length == 0 ? null : args);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
