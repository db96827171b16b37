/*
 * Builds the star map with Example.BuildScene before each test and ends it with Host.Quit after,
 * so every test starts from a fresh scene, since xUnit makes a new instance per test. Most tests
 * run one Host.Frame so the catalogues are read, then find stars and constellations by path under
 * GameObject.Find. Example.Command stands in for hovering, leaving, keys and the mouse, and the
 * tests check the label text, line renderers, sky rotation and cursor that follow.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// the star map as the start builds it: Example's scene, frames and commands
public class StarMapTests : IDisposable
{
	public StarMapTests() { Example.BuildScene(); }
	public void Dispose() { Host.Quit(); }

	// a point of the sky at RA and Dec in degrees
	static Vector3 Sky(float ra, float dec)
	{
		ra *= Mathf.PI / 180;
		dec *= Mathf.PI / 180;
		// Places the point on a sphere of radius 1000 with y toward Dec +90, so RA 0, Dec 0 gives
		// (1000, 0, 0) and RA 90, Dec 0 gives (0, 0, 1000).
		return new Vector3(1000 * Mathf.Cos(dec) * Mathf.Cos(ra), 1000 * Mathf.Sin(dec), 1000 * Mathf.Cos(dec) * Mathf.Sin(ra));
	}

	// where Betelgeuse and Rigel stand, from their catalogue coordinates
	static readonly Vector3 betelgeuseAt = Sky(5 * 15 + 55 * 0.25f + 10.31f / 240, 7 + 24 / 60f + 25.4f / 3600);
	/// <summary>
	/// Hours times 15, minutes times 0.25 and seconds over 240 turn RA into degrees, and the minus
	/// applies to Rigel's whole declination, not just its degrees.
	/// </summary>
	static readonly Vector3 rigelAt = Sky(5 * 15 + 14 * 0.25f + 32.27f / 240, -(8 + 12 / 60f + 5.9f / 3600));

	static bool IsNear(Vector3 a, Vector3 b)
	{
		// Each axis is held to 0.01 on its own, an absolute tolerance on a sky of radius 1000.
		return Math.Abs(a.x - b.x) < 0.01 && Math.Abs(a.y - b.y) < 0.01 && Math.Abs(a.z - b.z) < 0.01;
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True(IsNear(expected, actual), expected + " != " + actual);
	}

	static Transform[] Children(string path)
	{
		return GameObject.Find(path).transform.Cast<Transform>().ToArray();
	}

	[Fact]
	public void TheSkyIsBuiltFromTheCatalogues()
	{
		Host.Frame();
		var betelgeuse = GameObject.Find("Ori/Betelgeuse").transform;
		Near(betelgeuseAt, betelgeuse.position);
		// The expected scale works out to 19.1, checked to three decimals, where 0.45 is the value
		// that follows Betelgeuse's coordinates in its catalogue row in the next test.
		Assert.Equal((10 - 0.45f) * 2, betelgeuse.lossyScale.x, 3);
		Near(rigelAt, GameObject.Find("Ori/Rigel").transform.position);
		Assert.NotNull(GameObject.Find("Cas/8886"));	// no proper name
		Near(Sky(5 * 15 + 30 * 0.25f, 5), GameObject.Find("Ori").transform.position);
		Assert.Equal("オリオン座", GameObject.Find("Ori/Sphere").GetComponent<LineSwitch>().star_name);
		// Each tuple holds the constellation's object name, its display name, its star count and
		// its line count.
		foreach( var chart in new[] { ("Ori", "オリオン座", 8, 8), ("Cas", "カシオペヤ座", 5, 4), ("UMa", "おおぐま座", 7, 7) } )
		{
			var sphere = GameObject.Find(chart.Item1 + "/Sphere");
			Assert.Equal(chart.Item2, sphere.GetComponent<LineSwitch>().star_name);
			var stars = Children(chart.Item1).Where(t => t.gameObject.GetComponent<Line>() != null).Select(t => t.position).ToArray();
			Assert.Equal(chart.Item3, stars.Length);
			var lines = Children(chart.Item1 + "/Sphere").Select(t => t.gameObject.GetComponent<LineRenderer>()).ToArray();
			Assert.All(lines, l => Assert.False(l.enabled));
			var points = lines.SelectMany(l => Enumerable.Range(0, l.positionCount).Select(i => l.GetPosition(i))).ToArray();
			// The points of all renderers come to two per line, for example eight for Cassiopeia's
			// four lines.
			Assert.Equal(chart.Item4 * 2, points.Length);
			// With the next assertion this checks that every line endpoint sits on a star and
			// every star ends at least one line.
			Assert.All(points, p => Assert.Contains(stars, s => IsNear(s, p)));
			Assert.All(stars, s => Assert.Contains(points, p => IsNear(s, p)));
		}
	}

	[Fact]
	public void StarLoadReadsBothFormsAndStopsAtABadLine()
	{
		// The catalogue is swapped before the first frame, so the spawn reads this text: a
		// fourteen-field row, a nine-field row, a bad row and one row after it.
		Example.sky.GetComponent<Star_spawn>().star_data = new TextAsset(
			"27989,5,55,10.31,7,24,25.4,0.45,0,0,0,0,0,0\n" +
			"24436,5,14,32.27,0,8,12,5.9,0.18\n" +
			"bad line\n" +
			"25336,5,25,7.86,1,6,20,58.9,1.64");
		Host.Frame();
		Near(betelgeuseAt, GameObject.Find("Ori/Betelgeuse").transform.position);
		Near(rigelAt, GameObject.Find("Ori/Rigel").transform.position);
		// The row after the bad one is never read, and the bad row yields no star either.
		Assert.Null(GameObject.Find("Bellatrix"));
		Assert.Null(GameObject.Find("0"));
		Assert.Equal(new[] { "Betelgeuse", "Rigel", "Sphere" }, Children("Ori").Select(t => t.name).OrderBy(n => n));
	}

	[Fact]
	public void HoveringAConstellationShowsItsLinesAndName()
	{
		Host.Frame();
		// Renderers are captured before hovering so the same objects are checked after each
		// command.
		var lines = Children("Ori/Sphere").Select(t => t.gameObject.renderer).ToArray();
		Example.Command("hover Ori/Sphere");
		Assert.Equal("オリオン座", Example.text.GetComponent<GUIText>().text);
		Assert.All(lines, r => Assert.True(r.enabled));
		Assert.All(Children("Cas/Sphere"), t => Assert.False(t.gameObject.renderer.enabled));
		Example.Command("hover Cas/Sphere");	// straight from one to the other
		Assert.Equal("カシオペヤ座", Example.text.GetComponent<GUIText>().text);
		Assert.All(lines, r => Assert.False(r.enabled));
		Assert.All(Children("Cas/Sphere"), t => Assert.True(t.gameObject.renderer.enabled));
		Example.Command("leave");
		// Leaving sets the label to a single space rather than to an empty string.
		Assert.Equal(" ", Example.text.GetComponent<GUIText>().text);
		Assert.All(Children("Cas/Sphere"), t => Assert.False(t.gameObject.renderer.enabled));
	}

	[Fact]
	public void HoveringAStarShowsItsLineAndName()
	{
		Host.Frame();
		var line = GameObject.Find("Betelgeuse/StarLine").renderer;
		Assert.False(line.enabled);
		Example.Command("hover Betelgeuse");
		Assert.Equal("Betelgeuse", Example.text.GetComponent<GUIText>().text);
		Assert.True(line.enabled);
		Assert.False(GameObject.Find("Rigel/StarLine").renderer.enabled);
		Example.Command("leave");
		Assert.Equal(" ", Example.text.GetComponent<GUIText>().text);
		Assert.False(line.enabled);
	}

	[Theory]
	[InlineData("w", 0, 1)]
	[InlineData("s", 0, -1)]
	[InlineData("a", 1, -1)]
	[InlineData("d", 1, 1)]
	[InlineData("q", 2, -1)]
	[InlineData("e", 2, 1)]
	public void EachKeyTurnsTheSkyAboutItsOwnAxis(string key, int axis, int way)
	{
		Example.Command("key " + key + " 3");
		var rotation = Example.sky.transform.rotation;
		var expected = new float[3];
		// The test expects the count 3 to multiply a 0.05-degree step, so the turn is 0.15
		// degrees, and a quaternion's axis component for angle θ is sin(θ/2), here sin(0.15·π/360)
		// ≈ 0.001309, with the other two components 0.
		expected[axis] = way * Mathf.Sin(3 * 0.05f * Mathf.PI / 360);
		Assert.Equal(expected, new[] { rotation.x, rotation.y, rotation.z }, (a, b) => Math.Abs(a - b) < 1e-6);
	}

	[Fact]
	public void TheCursorFollowsTheMouse()
	{
		// Showing the cursor first makes the next assertion prove that the mouse command hid it.
		Screen.showCursor = true;
		Example.Command("mouse 640 200");
		Assert.False(Screen.showCursor);
		// The cursor is expected at a fraction of the screen, 0.5 across and 0.25 up, not at the
		// pixel position.
		Near(new Vector3(0.5f, 0.25f, 0), Example.cursor.transform.position);
	}
}
