using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Kills and deaths of every character in a match, human or computer, indexed by player index.
/// A character's score is its kills minus its deaths. The score screen shows them ranked by score
/// over the score grid, one row per character that took part.
/// </summary>
public class ScoreBoard
{
	private const int MAX_PLAYERS = Main.TOTAL_PLAYERS;
	private const int HEADING_Y = 28;
	private const int ROW_TOP = 44;
	private const int ROW_HEIGHT = 24;
	private const int ICON_X = 128;
	private const int AI_TAG_X = 152;
	private const int KILLS_X = 232;
	private const int DEATH_TAG_X = 248;
	private const int DEATHS_X = 296;
	private const int SCORE_X = 352;

	/// <summary>
	/// Colour names in palette order, the order of the COLOUR_GREY to COLOUR_GREEN menu tiles.
	/// </summary>
	private static readonly string[] colour_names = { "grey", "brown", "black", "red", "yellow", "purple", "blue", "green" };

	private int[] kills = new int[MAX_PLAYERS];
	private int[] deaths = new int[MAX_PLAYERS];

	// Appearance of each character, recorded as gameplay starts.
	private bool[] taking_part = new bool[MAX_PLAYERS];
	private bool[] is_ai = new bool[MAX_PLAYERS];
	private int[] colours = new int[MAX_PLAYERS];
	private PlayerCharacter.AnimalType[] animals = new PlayerCharacter.AnimalType[MAX_PLAYERS];

	// Final display, one row per ranked character.
	private BitmapPx grid;
	private Text[] headings;
	private SpritePaletted[] icons = new SpritePaletted[MAX_PLAYERS];
	private BitmapPx[] ai_tags = new BitmapPx[MAX_PLAYERS];
	private BitmapPx[] death_tags = new BitmapPx[MAX_PLAYERS];
	private Text[] kill_texts = new Text[MAX_PLAYERS];
	private Text[] death_texts = new Text[MAX_PLAYERS];
	private Text[] score_texts = new Text[MAX_PLAYERS];
	private List<int> ranking = new List<int>();

	/// <summary>
	/// Built once the global assets (fonts, tags, player material and anims) have loaded.
	/// </summary>
	public ScoreBoard( Texture grid_texture)
	{
		grid = new BitmapPx( grid_texture, BitmapPx.Align.CENTER);
		grid.CenterScreen();
		grid.SetLayer( Main.BG_EFFECTS_LAYER);

		Settings texts = new SettingsDatabase( Main.global_assets.Get<TextAsset>( "menu text")).GetSettings( "score board");
		headings = new Text[3]
		{
			NewText( Main.fonts["small"], KILLS_X, HEADING_Y, texts.Get( "kills")),
			NewText( Main.fonts["small"], DEATHS_X, HEADING_Y, texts.Get( "deaths")),
			NewText( Main.fonts["small"], SCORE_X, HEADING_Y, texts.Get( "score")),
		};

		// Each icon shows the first idle frame of the character's animal in its palette.
		Texture animal_texture = PlayerCharacter.animal_textures[0];
		Anims anims = new Anims( animal_texture.width, animal_texture.height, new SettingsDatabase( Main.global_assets.Get<TextAsset>( "animal anims")));
		for ( int i=0; i<MAX_PLAYERS; i++)
		{
			int y = ROW_TOP + i * ROW_HEIGHT;

			icons[i] = new SpritePaletted( Main.global_assets.Get<Material>( "player material"), PlayerCharacter.width, PlayerCharacter.height);
			icons[i].SetTexture( animal_texture);
			icons[i].SetFrame( anims.GetAnim( "idle")[0]);
			icons[i].SetLayer( Main.FOREGROUND_LAYER);
			icons[i].SetPos( ICON_X, y);

			ai_tags[i] = NewTag( "tag ai", AI_TAG_X, y);
			death_tags[i] = NewTag( "tag death", DEATH_TAG_X, y);

			kill_texts[i] = NewText( Main.fonts["score"], KILLS_X, y + 4, "0");
			death_texts[i] = NewText( Main.fonts["score"], DEATHS_X, y + 4, "0");
			score_texts[i] = NewText( Main.fonts["score"], SCORE_X, y + 4, "0");
		}
	}

	private Text NewText( Font font, int x, int y, string text)
	{
		Text t = new Text( font, x, y);
		t.SetAlign( Text.Align.RIGHT, Text.VAlign.TOP);
		t.SetLayer( Main.FOREGROUND_LAYER);
		t.SetText( text);
		return t;
	}

	private BitmapPx NewTag( string texture_id, int x, int y)
	{
		BitmapPx tag = new BitmapPx( Main.global_assets.Get<Texture>( texture_id), BitmapPx.Align.TOPLEFT);
		tag.SetPos( x, y);
		tag.SetLayer( Main.FOREGROUND_LAYER);
		return tag;
	}

	public void AddKill( int player_index)
	{
		kills[player_index]++;
	}

	public void AddDeath( int player_index)
	{
		deaths[player_index]++;
	}

	/// <summary>
	/// Kills minus deaths, as the score screen shows it.
	/// </summary>
	public int GetScore( int player_index)
	{
		return kills[player_index] - deaths[player_index];
	}

	/// <summary>
	/// Records who takes part in the match and how they look. Called as gameplay starts, while
	/// the characters that came through the portal are still in the manager.
	/// </summary>
	public void UpdateGameplayAppearances()
	{
		List<PlayerCharacter> characters = Main.player_character_manager.player_characters;
		for ( int i=0; i<MAX_PLAYERS; i++)
		{
			taking_part[i] = i < characters.Count;
			if ( taking_part[i])
			{
				is_ai[i] = characters[i] is PlayerCharacter_AI;
				colours[i] = characters[i].colour;
				animals[i] = characters[i].animal;
			}
		}
	}

	/// <summary>
	/// Characters that took part, best score first; equal scores keep player order.
	/// </summary>
	private List<int> GetRanking()
	{
		// OrderByDescending is a stable sort.
		return Enumerable.Range( 0, MAX_PLAYERS).Where( i => taking_part[i]).OrderByDescending( GetScore).ToList();
	}

	/// <summary>
	/// Ranks the characters and fills the rows that RenderFinalScores draws.
	/// </summary>
	public void UpdateScoreboard()
	{
		ranking = GetRanking();
		for ( int row=0; row<ranking.Count; row++)
		{
			int i = ranking[row];
			icons[row].SetPalette( colours[i]);
			kill_texts[row].SetText( kills[i].ToString());
			death_texts[row].SetText( deaths[i].ToString());
			score_texts[row].SetText( GetScore( i).ToString());
		}
	}

	public void ResetAllScores()
	{
		for ( int i=0; i<MAX_PLAYERS; i++)
		{
			kills[i] = 0;
			deaths[i] = 0;
		}
	}

	public void RenderFinalScores()
	{
		grid.Render();
		foreach( Text heading in headings)
		{
			heading.Render();
		}

		for ( int row=0; row<ranking.Count; row++)
		{
			icons[row].Render();
			if ( is_ai[ranking[row]])
			{
				ai_tags[row].Render();
			}
			death_tags[row].Render();
			kill_texts[row].Render();
			death_texts[row].Render();
			score_texts[row].Render();
		}
	}

	/// <summary>
	/// One line per character that took part, best first, for the log.
	/// </summary>
	public override string ToString()
	{
		List<int> ranked = GetRanking();
		string table = "Scores:";
		if ( ranked.Count == 0)
		{
			table += " no characters took part";
		}
		for ( int row=0; row<ranked.Count; row++)
		{
			int i = ranked[row];
			string name = ( is_ai[i] ? "Computer " : "Player ") + ( i + 1) + " (" + colour_names[colours[i]] + " " + animals[i].ToString().ToLower() + ")";
			table += string.Format( "\n{0}. {1,-26} kills {2,3}  deaths {3,3}  score {4,3}", row + 1, name, kills[i], deaths[i], GetScore( i));
		}
		return table;
	}
}
