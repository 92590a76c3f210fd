/*
 * Wraps Resources.Load, so assets come from a Resources folder by path; the second argument is
 * ignored.
 */
using System;
using UnityEngine;

public class AssetLoader : MonoBehaviour
{

    void Start()
    {

    }


    void Update()
    {

    }

    public static T Load<T>(string name, string externName) where T : UnityEngine.Object
    {
        return Resources.Load<T>(name);
    }
}
