using UnityEngine;

public class Line : MonoBehaviour {
	GameObject obj;
	string star_name;
	// Use this for initialization
	void Start () {
		star_name = this.gameObject.name;
		// Expects a child named StarLine under an object with this star's name. Hovering shows it
		// and publishes the name, and exit hides it again.
		obj = GameObject.Find (star_name + "/StarLine");
		obj.renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnMouseEnter () {
		obj .renderer.enabled = true;
		TextChange.star_name = star_name;
	}
	
	void OnMouseExit () {
		obj.renderer.enabled = false;
		TextChange.star_name = " ";
	}
}
