/*
 * Scrolls the material's texture offset at a speed in UV units per second, updating only while the
 * renderer is visible; SetSpeed snaps speeds under 0.01 to zero.
 */
using UnityEngine;

public class UVTileSpeed : MonoBehaviour
{
	Material m;
	private Vector2 _speed = new Vector2(0.5f,0);
	// Use this for initialization
	void Start () {
		m = GetComponent<MeshRenderer>().material;
	}

	public void SetSpeed(Vector2 speed) {
		if (speed.magnitude > 0.01f) {
			_speed = speed;
		} else {
			_speed =  Vector2.zero;
		}
	}

	void OnBecameVisible () {
		enabled = true;
	}
	void OnBecameInvisible () {
		enabled = false;
	}

	// Update is called once per frame
	void Update () {
		m.mainTextureOffset += (_speed * Time.deltaTime);
	}
}
