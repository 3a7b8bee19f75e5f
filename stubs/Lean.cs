// Stand-ins for three Unity packages: Lean Pool (Lean.LeanPool), Lean Touch (Lean.LeanTouch,
// Lean.LeanFinger) and LeanTween. Written from the game's calls; they do the work with the
// stand-in engine: pooled objects, swipes sent by the host, tweens that advance each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean {

    public class LeanPool : MonoBehaviour {
        public GameObject Prefab;

        private readonly HashSet<GameObject> spawned = new HashSet<GameObject>();
        private readonly Stack<GameObject> despawned = new Stack<GameObject>();

        // An active object with no parent: one despawned before, or a new one with a fresh
        // component of each of the prefab's types.
        public GameObject FastSpawn(Vector3 position, Quaternion rotation) {
            GameObject clone = despawned.Count > 0 ? despawned.Pop() : Clone();
            clone.transform.SetParent(null);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.SetActive(true);
            spawned.Add(clone);
            return clone;
        }

        private GameObject Clone() {
            GameObject clone = new GameObject(Prefab.name);
            foreach (Component component in Prefab.components) {
                if (!(component is Transform)) {
                    clone.AddComponent(component.GetType());
                }
            }
            return clone;
        }

        // Despawning an object that is not out does nothing.
        public void FastDespawn(GameObject clone) {
            if (spawned.Remove(clone)) {
                clone.SetActive(false);
                despawned.Push(clone);
            }
        }
    }

    public class LeanFinger {
        public Vector2 SwipeDelta;
    }

    public static class LeanTouch {
        public static event Action<LeanFinger> OnFingerSwipe;

        // The host's call: a finger swiped across the screen by this much.
        public static void Swipe(Vector2 delta) {
            OnFingerSwipe?.Invoke(new LeanFinger { SwipeDelta = delta });
        }
    }
}

public class LTDescr {
    internal GameObject target;
    internal float time;
    internal float elapsed;
    internal Action<float> apply;
    internal Action onComplete;

    public LTDescr setOnComplete(Action onComplete) {
        this.onComplete = onComplete;
        return this;
    }
}

// Each tween moves with game time, frame by frame, and calls its completion once at the end.
public static class LeanTween {
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr moveY(GameObject gameObject, float to, float time) {
        float from = gameObject.transform.position.y;
        return Add(gameObject, time, t => {
            Vector3 position = gameObject.transform.position;
            gameObject.transform.position = new Vector3(position.x, from + (to - from) * t, position.z);
        });
    }

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float degrees, float time) {
        float turned = 0f;
        return Add(gameObject, time, t => {
            gameObject.transform.Rotate(axis, degrees * t - turned);
            turned = degrees * t;
        });
    }

    public static LTDescr value(GameObject gameObject, Action<Color> callback, Color from, Color to, float time) {
        return Add(gameObject, time, t => callback(Color.Lerp(from, to, t)));
    }

    private static LTDescr Add(GameObject target, float time, Action<float> apply) {
        LTDescr tween = new LTDescr { target = target, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    internal static void Advance(float deltaTime) {
        foreach (LTDescr tween in tweens.ToArray()) {
            if (tween.target == null) {
                tweens.Remove(tween);
                continue;
            }
            tween.elapsed += deltaTime;
            float t = Math.Min(1f, tween.elapsed / tween.time);
            tween.apply(t);
            if (t >= 1f) {
                tweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }
}
