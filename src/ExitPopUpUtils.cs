/*
 * Shows and hides the exit confirmation object, and quits the application on request.
 */
using UnityEngine;

public class ExitPopUpUtils : MonoBehaviour {

    [SerializeField] private GameObject exitPopUp;

    public void ShowExitPopUps() {
        exitPopUp.SetActive(true);
    }

    public void QuitClicked() {
        Application.Quit();
    }

    public void StayClicked() {
        exitPopUp.SetActive(false);
    }
}
