/*
 * Caches the object's children at Start. While the mouse is over the object their renderers are
 * shown and star_name is published to TextChange; leaving hides them and publishes a single space.
 */
using UnityEngine;

public class LineSwitch : MonoBehaviour {
	GameObject[] Line;
	public string star_name;

	// Use this for initialization
	void Start () {
		Line = new GameObject[this.gameObject.transform.childCount];//オブジェクトの子の数を取る
			for( int i = 0; i < this.gameObject.transform.childCount; i++ ){
			Line[i] = this.gameObject.transform.GetChild(i).gameObject;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnMouseEnter () {
		foreach(GameObject g in Line){
			g.renderer.enabled = true;
		}
		TextChange.star_name = star_name;
	}
	
	void OnMouseExit () {
		foreach(GameObject g in Line){
			g.renderer.enabled = false;
		}
		TextChange.star_name = " ";
	}
}
