using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameOver : MonoBehaviour {

    // Use this for initialization
    void Start() {
        var b = gameObject.GetComponentInChildren<Button>();
        b.onClick.AddListener(Restart);
    }

    // Update is called once per frame
    void Update() {
    }

    void Restart() {
        GlobalCoroutine.Instance.Release();
        // Build index 0 is the first scene in the build settings. Release runs before the load.
        SceneManager.LoadScene(0);
    }
}
