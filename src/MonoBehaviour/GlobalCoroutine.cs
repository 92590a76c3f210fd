/*
 * Keeps one persistent object whose public StartCoroutine lets other code run coroutines without
 * its own MonoBehaviour. Instance is null until Awake runs, and Release stops all coroutines and
 * destroys the object.
 */
using System.Collections;
using UnityEngine;

public class GlobalCoroutine : MonoBehaviour
{
    public GlobalCoroutine()
    {
    }

    void Start()
    {

    }

    private static GlobalCoroutine s_instance;
    public static GlobalCoroutine Instance
    {
        get { return s_instance; }
    }

    void Awake()
    {
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public new Coroutine StartCoroutine(IEnumerator routine)
    {
        return base.StartCoroutine(routine);
    }

    void Update()
    {
    }

    public void Release()
    {
        StopAllCoroutines();
        Destroy(s_instance.gameObject);
    }
}
