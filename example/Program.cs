// The start: does Unity's part for the star map. It builds the scene as the Unity scene would, runs frames through
// the engine stand-in (stubs/UnityEngine), prints the sky, then takes typed commands from standard input.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Example
{
	public static GameObject	sky;
	public static GameObject	text;
	public static GameObject	cursor;
	/// <summary>
	/// The object last sent OnMouseEnter, or null; hover and leave send it OnMouseExit before
	/// letting go of it.
	/// </summary>
	private static GameObject	_hovered;

	// builds the scene as the Unity scene would
	public static void BuildScene()
	{
		var		mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();

		// the star prefab: a blank sphere with Line and its child "StarLine"
		var		star = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		star.name = "Star";
		star.AddComponent<Line>();
		new GameObject("StarLine").AddComponent<LineRenderer>().transform.parent = star.transform;
		Host.Asset(star);

		sky = new GameObject("Sky");
		// This scale puts the stars 1000 from the origin, the radius the star map tests expect.
		sky.transform.localScale = new Vector3(1000, 1000, 1000);
		var		spawn = sky.AddComponent<Star_spawn>();
		spawn.star_data = _Load("star_data");
		spawn.hip_name = _Load("hip_name");
		spawn.star_name = _Load("star_name");
		spawn.star_line = _Load("star_line");
		spawn.constellation = _Load("constellation");
		spawn.const_name = _Load("const_name");
		spawn.star_prefab = star;
		spawn.snow = new Material(Shader.Find("Diffuse"));
		sky.AddComponent<Rotate>();

		text = new GameObject("Text");
		text.AddComponent<GUIText>();
		text.AddComponent<TextChange>();

		cursor = new GameObject("Cursor");
		cursor.AddComponent<MouseCursor>();

		new GameObject("OVRCameraController").AddComponent<OVRCameraController>();
		new GameObject("OVRAgent").AddComponent<OVRAgent>();
	}

	private static TextAsset _Load(string name)
	{
		// Each catalogue is Data/<name>.csv under the data path; a missing file throws and stops
		// BuildScene.
		return	new TextAsset(File.ReadAllText(Path.Combine(Application.dataPath, "Data", name + ".csv")));
	}

	// one frame, at about 60 a second
	public static void Frame()
	{
		Host.Frame();
		// The sleep does not count the frame's own work, so 60 a second is the most it reaches.
		Thread.Sleep(16);
	}

	// each constellation with its Japanese name, its number of lines and its stars
	public static void PrintSky()
	{
		foreach( Transform chart in sky.transform )
		{
			var		sphere = OVRAgentCommon.FindGameObjectInChildren(chart, "Sphere");
			// A chart with no "Sphere" child is a lone star, printed on its own.
			if( sphere == null )
			{
				_PrintStar(chart);
				continue;
			}
			// Each LineRenderer holds its points in pairs, one line a pair: 6 points count as 3
			// lines.
			int		lines = sphere.transform.Cast<Transform>().Sum(l => l.gameObject.GetComponent<LineRenderer>().positionCount / 2);
			Console.WriteLine(chart.name + " " + sphere.GetComponent<LineSwitch>().star_name + ": " + lines + " lines");
			foreach( Transform star in chart )
			{
				if( star != sphere.transform )
				{
					_PrintStar(star);
				}
			}
		}
	}

	private static void _PrintStar(Transform star)
	{
		Console.WriteLine("  " + star.name + " at " + star.position + " size " + star.lossyScale.x.ToString("F2"));
	}

	// the GUIText's text, the sky's rotation, the cursor's position and the head orientation (when the agent is on)
	public static string Status()
	{
		string	status = "text: " + text.GetComponent<GUIText>().text + " | sky: " + sky.transform.rotation + " | cursor: " + cursor.transform.position;
		float	w = 0, x = 0, y = 0, z = 0;
		// When this returns false the status simply leaves the head out.
		if( OVRAgentDevice.OVR_GetSensorOrientation(0, ref w, ref x, ref y, ref z) )
		{
			// The call filled w first, but the constructor takes x, y, z, w.
			status += " | head: " + new Quaternion(x, y, z, w);
		}
		return	status;
	}

	// carries out one typed command and prints the status; false on quit
	public static bool Command(string line)
	{
		var		words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// A blank line gives the empty command, which falls to "unknown command".
		string	command = words.Length > 0 ? words[0] : "";
		// Only "key" changes this; "key w 0" runs no frame, so the key is set and released unseen.
		int		frames = 1;
		float	x = 0, y = 0;
		if( command == "quit" )
		{
			return	false;
		}
		else if( command == "hover" && words.Length == 2 )
		{
			var		target = GameObject.Find(words[1]);
			if( target == null )
			{
				Console.WriteLine("nothing at " + words[1]);
				return	true;
			}
			if( _hovered != null )
			{
				_hovered.SendMessage("OnMouseExit");	// the mouse leaves the last object first
			}
			_hovered = target;
			_hovered.SendMessage("OnMouseEnter");
		}
		else if( command == "leave" && words.Length == 1 )
		{
			if( _hovered == null )
			{
				Console.WriteLine("nothing hovered");
				return	true;
			}
			_hovered.SendMessage("OnMouseExit");
			_hovered = null;
		}
		else if( command == "key" && words.Length == 3 && int.TryParse(words[2], out frames) )
		{
			Input.SetKey(words[1], true);
		}
		else if( command == "mouse" && words.Length == 3 && float.TryParse(words[1], out x) && float.TryParse(words[2], out y) )
		{
			Input.mousePosition = new Vector3(x, y, 0);
		}
		else if( command == "reset" && words.Length == 1 )
		{
			OVRAgentDevice.OVR_ResetSensorOrientation(0);
		}
		else
		{
			Console.WriteLine("unknown command: " + line);
			return	true;
		}
		// Every other accepted command runs one frame before the status is printed.
		for( int i = 0; i < frames; i++ )
		{
			Frame();
		}
		if( command == "key" )
		{
			// Released only after all its frames, so the key is held through each of them.
			Input.SetKey(words[1], false);
		}
		Console.WriteLine(Status());
		return	true;
	}

	static void Main()
	{
		BuildScene();
		// After BuildScene, so the scene's own OVRAgent is used; the tests show an agent added
		// after another removes itself.
		OVRAgentDevice.OVR_Initialize();
		// Star_spawn builds the stars on this first frame; PrintSky before it would find none.
		Frame();
		PrintSky();
		string	line;
		// End of input ends the loop as "quit" does.
		while( (line = Console.ReadLine()) != null && Command(line) )
		{
		}
		Host.Quit();
	}
}
