using UnityEngine;

/// <summary>
/// No fields and empty handlers, so attaching it has no effect.
/// </summary>
public class Star_name : MonoBehaviour {


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
