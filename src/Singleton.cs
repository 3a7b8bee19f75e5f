using UnityEngine;

// One object of T for the whole game, made on first use and kept from scene to scene.
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    private static T instance;

    public static T Instance {
        get {
            if (instance == null) {
                GameObject singleton = new GameObject(typeof(T).Name);
                instance = singleton.AddComponent<T>();
                DontDestroyOnLoad(singleton);
            }
            return instance;
        }
    }
}
