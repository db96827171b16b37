using UnityEngine;

public class TextChange : MonoBehaviour {
	/// <summary>
	/// Shared by every hover handler and shown each frame. Start resets it to a single space.
	/// </summary>
	public static string star_name;

	// Use this for initialization
	void Start () 
	{
		star_name = " ";
	}
	
	// Update is called once per frame
	void Update () 
	{
		this.guiText.text = star_name;
	}
}
