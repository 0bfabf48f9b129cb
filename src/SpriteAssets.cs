using UnityEngine;

/// <summary>
/// A sprite sheet and its animations, queued on a given AssetLoader: name.png and
/// name_anim_db.txt in Assets/, or in Assets/themes/theme/ when a theme is given. LoadDone takes
/// them out of the loader once it has finished; size is the default animation's frame size.
/// </summary>
public class SpriteAssets
{
	public Texture tex;
	public Anims anims;
	public Vector2Int size;
	private AssetLoader loader;
	private string tex_path;
	private string db_path;

	public SpriteAssets(string name, AssetLoader loader, string theme = "")
	{
		this.loader = loader;
		string folder = theme == "" ? "Assets/" : "Assets/themes/" + theme + "/";
		tex_path = folder + name + ".png";
		db_path = folder + name + "_anim_db.txt";
		// The paths double as ids, so they never clash with other assets in the same batch.
		loader.Load<Texture>(tex_path, tex_path);
		loader.Load<TextAsset>(db_path, db_path);
	}

	public void LoadDone()
	{
		tex = loader.Get<Texture>(tex_path);
		SettingsDatabase db = new SettingsDatabase(loader.Get<TextAsset>(db_path));
		anims = new Anims(tex.width, tex.height, db);
		size = db.GetVector2Int(db.GetNames()[0], "size");
	}

	/// <summary>
	/// Gives the sprite the sheet, the frame size and the default animation's first frame.
	/// </summary>
	public void Apply(SpritePaletted sprite)
	{
		sprite.SetTexture(tex);
		sprite.SetSize(size.x, size.y);
		sprite.SetFrame(anims.GetDefault()[0]);
	}
}
