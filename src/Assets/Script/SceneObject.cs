/*
 * Base for objects placed on the grid. Start launches a coroutine that about every 0.1 seconds
 * calls the subclass's UpdateWrap with the time since the previous call, and SetPosition stores
 * the cell coordinates that subclasses use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SceneObject : MonoBehaviour
{
    /// <summary>
    /// 坐标
    /// </summary>
    protected int _x;
    protected int _y;
    protected float _temperature;
    /// <summary>
    /// 获取长度
    /// </summary>
    public abstract int GetWidth();
    /// <summary>
    /// 获取高度
    /// </summary>
    public abstract int GetHeight();
    public abstract float GetMass();
    public abstract void UpdateWrap(float deltaTime);

    protected SceneObject()
    {
    }

    /// <summary>
    /// -1 marks that no tick has run yet, so the first UpdateWrap receives the default 0.1.
    /// </summary>
    float lastupdateTime = -1;

    private void Start()
    {
        StartCoroutine(UpdateCo());
    }

    private void Update()
    {
    }

    IEnumerator UpdateCo()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            var thistime = Time.time;
            var updateTime = 0.1f;
            if (lastupdateTime == -1)
            {
                lastupdateTime = thistime;
            }
            else
            {
                updateTime = thistime - lastupdateTime;
                lastupdateTime = thistime;
            }
            UpdateWrap(updateTime);
        }
    }

    public void SetPosition(int x, int y)
    {
        _x = x;
        _y = y;
    }
}
