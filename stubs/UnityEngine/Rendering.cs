// Stand-in for Unity's engine (UnityEngine): cameras, renderers, materials and assets. Nothing is drawn: they hold
// what the scripts set, so that it can be read back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere }
	public enum CameraClearFlags { Skybox = 1, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public Matrix4x4 projectionMatrix;

		// the camera whose object is tagged "MainCamera"
		public static Camera main
		{
			// Unlike Unity, which returns only an enabled camera tagged MainCamera, this stub can
			// also return a disabled one.
			get { return GameObject.scene.Where(g => g.tag == "MainCamera").Select(g => g.camera).FirstOrDefault(c => c != null); }
		}

		// screen pixels to 0..1 of the screen
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			// This stub divides by the whole screen's size, while Unity uses the camera's own
			// pixel rectangle, so the results differ for a camera that covers only part of the
			// screen.
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		public float startWidth, endWidth;
		private Vector3[] _positions = new Vector3[0];

		public int positionCount { get { return _positions.Length; } }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetVertexCount(int count) { System.Array.Resize(ref _positions, count); }
		public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
		public Vector3 GetPosition(int index) { return _positions[index]; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class GUIText : Behaviour
	{
		public string text;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
	}

	public class TextAsset : Object
	{
		public readonly string text;
		public TextAsset(string text) { this.text = text; }
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			if( !_shaders.TryGetValue(name, out shader) )
			{
				_shaders[name] = shader = new Shader { name = name };
			}
			return shader;
		}
	}

	// a property is there once it has been set
	public class Material : Object
	{
		private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

		public Shader shader;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = new Vector2(1, 1);

		public Material(Shader shader) { this.shader = shader; name = shader.name; }
		public bool HasProperty(string propertyName) { return _vectors.ContainsKey(propertyName); }
		public void SetVector(string propertyName, Vector4 vector) { _vectors[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { Vector4 vector; _vectors.TryGetValue(propertyName, out vector); return vector; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	// no pixels: nothing is drawn to read
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}
}
