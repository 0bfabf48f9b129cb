// Plain stand-in for UnityEngine.Shader and UnityEngine.Material, and the plain-text .mat format
// that stands in for Unity's material assets.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// A shader is only its name and its property names. Two exist here: "Universal Render
	/// Pipeline/Unlit" (_BaseMap, _BaseColor) and "Custom/PlayerPaletteSwap" (_MainTex, _BaseColor,
	/// _PaletteSwapIndex).
	/// </summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly List<string> id_names = new List<string>();

		static readonly Shader[] shaders =
		{
			new Shader("Universal Render Pipeline/Unlit", "_BaseMap", "_BaseColor"),
			new Shader("Custom/PlayerPaletteSwap", "_MainTex", "_BaseColor", "_PaletteSwapIndex"),
		};

		internal readonly HashSet<string> properties;

		Shader(string name, params string[] properties)
		{
			this.name = name;
			this.properties = new HashSet<string>(properties);
		}

		/// <summary>
		/// The shader of that name, or null.
		/// </summary>
		public static Shader Find(string name)
		{
			foreach (Shader shader in shaders)
				if (shader.name == name) return shader;
			return null;
		}

		/// <summary>
		/// A stable id per property name; Material maps it back to the name.
		/// </summary>
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id))
			{
				id = id_names.Count;
				ids.Add(name, id);
				id_names.Add(name);
			}
			return id;
		}

		internal static string IDToName(int id) { return id_names[id]; }
	}

	/// <summary>
	/// A shader plus textures, colours and ints keyed by property name. Copies are deep (textures
	/// are shared references, as in Unity). A .mat file here is plain text: "shader = NAME", then
	/// "PROPERTY = VALUE" lines (a colour as four numbers r g b a, an int as one number); '#' lines
	/// and blank lines are skipped.
	/// </summary>
	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures;
		readonly Dictionary<string, Color> colors;
		readonly Dictionary<string, int> ints;

		public Shader shader { get; }

		public Material(Shader shader)
		{
			this.shader = shader;
			textures = new Dictionary<string, Texture>();
			colors = new Dictionary<string, Color>();
			ints = new Dictionary<string, int>();
		}

		/// <summary>
		/// An independent copy: later changes to either do not reach the other.
		/// </summary>
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			textures = new Dictionary<string, Texture>(source.textures);
			colors = new Dictionary<string, Color>(source.colors);
			ints = new Dictionary<string, int>(source.ints);
		}

		/// <summary>
		/// The main colour, _BaseColor (white when unset).
		/// </summary>
		public Color color { get { return colors.TryGetValue("_BaseColor", out Color c) ? c : Color.white; } }

		/// <summary>
		/// True only when the shader has that property.
		/// </summary>
		public bool HasProperty(string name) { return shader.properties.Contains(name); }

		public void SetTexture(string name, Texture value) { textures[name] = value; }

		/// <summary>
		/// The texture set under that name, or null.
		/// </summary>
		public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }

		public void SetColor(string name, Color value) { colors[name] = value; }

		public void SetInt(string name, int value) { ints[name] = value; }
		public void SetInt(int nameID, int value) { SetInt(Shader.IDToName(nameID), value); }

		/// <summary>
		/// Reads a plain-text .mat file (format in the class summary); the material is named after
		/// the file.
		/// </summary>
		internal static Material Load(string path)
		{
			Material material = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				int eq = line.IndexOf('=');
				string key = line.Substring(0, eq).Trim();
				string value = line.Substring(eq + 1).Trim();
				string[] n = value.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
				if (key == "shader")
				{
					material = new Material(Shader.Find(value));
					material.name = Path.GetFileNameWithoutExtension(path);
				}
				else if (n.Length == 1)
				{
					material.SetInt(key, int.Parse(value, CultureInfo.InvariantCulture));
				}
				else
				{
					material.SetColor(key, new Color(float.Parse(n[0], CultureInfo.InvariantCulture), float.Parse(n[1], CultureInfo.InvariantCulture),
						float.Parse(n[2], CultureInfo.InvariantCulture), float.Parse(n[3], CultureInfo.InvariantCulture)));
				}
			}
			return material;
		}
	}
}
