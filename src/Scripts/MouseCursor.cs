using UnityEngine;

public class MouseCursor : MonoBehaviour {

	// Use this for initialization
	void Start () {
			Screen.showCursor = false;
	}
	
	// Update is called once per frame
	void Update () {
		// Viewport coordinates in 0..1 are used directly as a world position.
		Vector3 mousePoint = Camera.main.ScreenToViewportPoint(Input.mousePosition);
		this.gameObject.transform.position = mousePoint;
	}
}
