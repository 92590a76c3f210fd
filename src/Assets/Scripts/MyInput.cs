/*
 * Each frame while Enable is set, holding the left mouse button over a collider on the MouseClick
 * layer sends the clicked cell's MatterGrid and position to GridInfo. Input is ignored while
 * LeftController is moving, when any touch or the mouse is over UI, or when no GridInfo exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class MyInput : MonoBehaviour
{

    public static bool Enable = false;//判断是不是编辑器开启了

	int clicklayer;
	void Start()
	{
		// Bit mask for the MouseClick layer, used as the OverlapPoint filter.
		clicklayer=1<<LayerMask.NameToLayer("MouseClick");
    }
	void Update()
	{
		if(Enable==false)
		    return;
        if(LeftController.instance.IsInMoving)
            return;

		if (Input.touchCount > 0)
		{
		    for (int i = 0; i < Input.touchCount; i++)
		    {
		        if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
                    return;
		    }
		}
		if(EventSystem.current.IsPointerOverGameObject())
			return;
        if (GridInfo.Instance == null)
            return;

		if ( Input.GetMouseButton(0) )
		{
            Vector2 mp = Input.mousePosition;
		    Vector3 worldPos = Camera.main.ScreenToWorldPoint(mp);

			Collider2D col=Physics2D.OverlapPoint(worldPos,clicklayer);


			if(col!=null)
			{
				// The hit collider must sit on a child of the MatterGridBehaviour object.
				MatterGridBehaviour mgb = col.transform.parent.GetComponent<MatterGridBehaviour>();
                GridInfo.Instance.SetMatterGrid(mgb.mg,mgb.transform.position);
			}

		}
		if(Input.GetMouseButtonUp(1))
		{

		}

	}
}
