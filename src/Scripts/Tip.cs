/*
 * Cycles through six tip lines, five seconds each, by chaining Invoke on Next; after the last line
 * the object deactivates itself, about 30 seconds after Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tip : MonoBehaviour {
    public Text text;
    private string[] texts = new string[]{
       "XXX ,居然坑我， 没有空调这冰天雪地的怎么活啊",
        "连买被子的钱都没有了，今晚看来要挂这了",
        "还是烤火取暖吧 ，在室内点火，城管应该不管吧",
        "听说室内烤火很容易中毒挂掉啊，还是小心点好",
         "提示 待在零度以下的环境内有损健康",
        "提示 注意关注空气环境，远离一氧化碳"
    };

    int index;
    // Use this for initialization
    void Start() {
        text.text = texts[index];
        Invoke("Next", 5);
    }

    // Update is called once per frame
    void Update() {
    }

    public void Next() {
        index++;
        // index reaches texts.Length after the sixth line, which ends the chain.
        if (index >= texts.Length) {
            gameObject.SetActive(false);
            return;
        }
        text.text = texts[index];
        Invoke("Next", 5);
    }
}
