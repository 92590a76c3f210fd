/*
 * Forwards UI button clicks to delegates: Start wires JumpButton to JumpEvent and FireButton to
 * FireEvent, and the static instance, set at construction, lets other code subscribe.
 */
using UnityEngine;
using UnityEngine.UI;

public class Controller : MonoBehaviour {
    public static Controller instance;
    public Button JumpButton;
    public Button FireButton;

    public System.Action JumpEvent;
    public System.Action FireEvent;

    public Controller() {
        instance = this;
    }

    void Start() {
        JumpButton.onClick.AddListener(Jump);
        FireButton.onClick.AddListener(Fire);
    }

    // Update is called once per frame
    void Update() {
    }

    void Fire() {
        FireEvent ();
    }
    void Jump() {
        JumpEvent();
    }
}
