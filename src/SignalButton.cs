/*
 * Makes a Unity UI button raise one of the common game signals when clicked. The signal is picked
 * in the inspector from an Odin dropdown of type names and stored as a string. InvokeSignal maps
 * that string back to a signal type through a switch and calls GlobalContext.Invoke. Adding a
 * signal needs a new entry in both the dropdown list and the switch.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

/// <summary>
/// Executes ui's button click, then invokes signal selected in the inspector
/// </summary>
/// <remarks>
/// This class should be attached to any visual button that needs signaling.
/// Use GlobalContext.Invoke to invoke signals
/// </remarks>
[RequireComponent(typeof(Button))]
public class SignalButton : MonoBehaviour {

    [ValueDropdown("signalTypes")]
    public string InvokeOnClick;

    /// <summary>
    /// The entries come from typeof(...).Name, but the case labels are literals, so renaming a
    /// signal type makes its button silently do nothing.
    /// </summary>
    private ValueDropdownList<string> signalTypes =
        new ValueDropdownList<string>() {
            typeof(PauseGameSignal).Name,
            typeof(ResumeGameSignal).Name,
            typeof(RequestEndGameSignal).Name,
            typeof(EndGameSignal).Name,
            typeof(SubmitScoreSignal).Name,
            typeof(ExitGameSignal).Name,
            typeof(NewGameSignal).Name,
            typeof(RequestSettingsSignal).Name
        };


    Button button;

	// Use this for initialization
	void Start () {
		button = GetComponent<Button>();
        // A click before RegisterSignals has run throws from GlobalContext.Invoke.
        button.onClick.AddListener(delegate() { InvokeSignal(); });
	}
	
    public void InvokeSignal() {
        switch(InvokeOnClick) {
            // An empty or unknown name does nothing.
            default: {
                break;
            }

            case "PauseGameSignal": {
                GlobalContext.Invoke<PauseGameSignal>();
                break;
            }

            case "ResumeGameSignal": {
                GlobalContext.Invoke<ResumeGameSignal>();
                break;
            }

            case "RequestEndGameSignal": {
                GlobalContext.Invoke<RequestEndGameSignal>();
                break;
            }

            case "EndGameSignal": {
                GlobalContext.Invoke<EndGameSignal>();
                break;
            }

            case "SubmitScoreSignal": {
                GlobalContext.Invoke<SubmitScoreSignal>();
                break;
            }

            case "ExitGameSignal": {
                GlobalContext.Invoke<ExitGameSignal>();
                break;
            }

            case "NewGameSignal": {
                GlobalContext.Invoke<NewGameSignal>();
                break;
            }

            case "RequestSettingsSignal": {
                GlobalContext.Invoke<RequestSettingsSignal>();
                break;
            }
        }
    }
}
