/*
 * Each frame, every held key among w/s, a/d and q/e turns the object by VEC degrees about its
 * local X, Y or Z axis, so the turn speed depends on frame rate.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	public float VEC = 0.05f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Move ();
	}

	void Move()
	{
		if (Input.GetKey("w"))
		{
			this.gameObject.transform.Rotate(VEC,0,0);
		}
		if (Input.GetKey("s"))
		{
			this.gameObject.transform.Rotate(-VEC,0,0);
		}
		if (Input.GetKey("a"))
		{
			this.gameObject.transform.Rotate(0,-VEC,0);
		}
		if (Input.GetKey("d"))
		{
			this.gameObject.transform.Rotate(0,VEC,0);
		}
		if (Input.GetKey("q"))
		{
			this.gameObject.transform.Rotate(0,0,-VEC);
		}
		if (Input.GetKey("e"))
		{
			this.gameObject.transform.Rotate(0,0,VEC);
		}
	}

}
