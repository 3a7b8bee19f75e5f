/*
 * Plays randomized trigger animations on two groups of light-shaft Animators. Start copies the
 * serialized trigger names into working lists and launches one delayed coroutine per shaft, and
 * StartAnim lets other code queue another run for a single shaft. Each run waits a random 0 to 2
 * seconds, then draws a trigger without replacement from its group's list. The list is refilled
 * only once it is empty, so every name in a group is used once before any repeats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightShaftsSpawner : MonoBehaviour {

    [SerializeField] private GameObject[] bigLightShafts;
    [SerializeField] private GameObject[] smallLightShafts;

    [SerializeField] private string[] smallLineTriggers;
    [SerializeField] private string[] bigLineTriggers;

    private List<string> smallLineTriggersList;
    private List<string> bigLineTriggersList;

    void Start() {

        smallLineTriggersList = new List<string>();
        bigLineTriggersList = new List<string>();

        smallLineTriggersList.AddRange(smallLineTriggers);
        bigLineTriggersList.AddRange(bigLineTriggers);

        for (int i = 0; i < bigLightShafts.Length; i++) {
            // The coroutine is started by name with an object[] that packs the shaft index and
            // whether the shaft belongs to the small group.
            StartCoroutine("lineMovingCoroutine", new object[] { i, false });
        }
        for (int i = 0; i < smallLightShafts.Length; i++) {
            StartCoroutine("lineMovingCoroutine", new object[] { i, true });
        }
    }

    public void StartAnim(int index, bool small) {
        StartCoroutine("lineMovingCoroutine", new object[] { index, small });
    }

    IEnumerator lineMovingCoroutine(object[] args) {
        int index = (int)args[0];
        bool small = (bool)args[1];

        float waitTime = Random.Range(0f, 2f);
        yield return new WaitForSeconds(waitTime);
        if (small) {
            Animator anim = smallLightShafts[index].GetComponent<Animator>();
            if (smallLineTriggersList.Count == 0) {
                smallLineTriggersList.AddRange(smallLineTriggers);
            }

            // The integer Random.Range excludes its upper bound, so listIndex stays in range. The
            // list must be non-empty here, which needs at least one serialized trigger.
            int listIndex = Random.Range(0, smallLineTriggersList.Count);

            anim.SetTrigger(smallLineTriggersList[listIndex]);
            smallLineTriggersList.RemoveAt(listIndex);

        } else {
            Animator anim = bigLightShafts[index].GetComponent<Animator>();
            if (bigLineTriggersList.Count == 0) {
                bigLineTriggersList.AddRange(bigLineTriggers);
            }

            int listIndex = Random.Range(0, bigLineTriggersList.Count);
            anim.SetTrigger(bigLineTriggersList[listIndex]);
            bigLineTriggersList.RemoveAt(listIndex);
        }
    }
}
