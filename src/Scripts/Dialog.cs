/*
 * Runs a timed two-line dialog: the first text shows at Start, the second 3.5 seconds later, and
 * MainGame.DialogOver is called 3.5 seconds after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour {
    public Sprite baozupo;
    public Sprite main;
    public Text text;
    private string[] texts = new string[]{
        "这就是你要租的地下室，1个月一千，你要觉得可以，现在就付钱，付三压一。",
        "拿好，这是地下室的钥匙。忘了和你说了，这个地下室是<color=#ff0000>没得空调的</color>"
    };

    private float dialogtime = 3.5f;

    // Use this for initialization
    void Start() {
        text.text = texts[0];
        // Invoke looks methods up by name, so renaming Next or Over silently breaks the chain.
        Invoke("Next", dialogtime);
    }

    // Update is called once per frame
    void Update() {
    }

    public void Next() {
        text.text = texts[1];
        Invoke("Over", dialogtime);
    }

    public void Over() {
        MainGame.Instance.DialogOver();
    }
}
