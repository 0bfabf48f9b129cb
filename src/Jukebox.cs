/*
 * Plays background music chosen by level or theme, plus one-shot sound effects on a second
 * AudioSource so effects do not cut the music. PlayNextSong picks a playlist, PlaySong queues the
 * clip on a reset AssetLoader, and SongLoaded, the loader's callback, starts it and tweens the
 * volume back to the stored level. Update drives the tween that DipVolume and RestoreVolume start.
 */
using System.Collections.Generic;
using UnityEngine;

public class Jukebox {
   private Playlist generic_playlist;
   private Dictionary<string, Playlist> theme_playlists;
   private Dictionary<string, Playlist> level_playlists;
   private AudioSource player;
   private AudioSource effects;
   private GameObject game_object;
   /// <summary>
   /// Target music volume; a dip tweens away from it and RestoreVolume tweens back to it.
   /// </summary>
   private float volume = 1;
   private AssetLoader asset_loader;
   private string cur_song_id;
   private Tween volume_tween;
   private Playlist current_playlist;
   public Jukebox() {
      theme_playlists = new Dictionary<string, Playlist>();
      level_playlists = new Dictionary<string, Playlist>();
      game_object = new GameObject("jukebox");
      game_object.transform.position = Main.camera.transform.position;
      player = game_object.AddComponent<AudioSource>();
      player.loop = true;
      effects = game_object.AddComponent<AudioSource>();
      volume_tween = new Tween(0, 1, 1);
      volume_tween.Stop();
      asset_loader = new AssetLoader(SongLoaded);
   }

   public void Update(float deltaTime) {
      if (volume_tween.Done())
         return;
      player.volume = volume_tween.Update(deltaTime);
   }
   
   public void AddGenericPlaylist(string[] song_names, bool shuffle = true) {
      generic_playlist = new Playlist(song_names, shuffle, "");
   }

   public void AddThemePlaylist(string theme_name, string[] song_names, bool shuffle = true) {
      Playlist playlist = new Playlist(song_names, shuffle, "");
      theme_playlists[theme_name] = playlist;
   }

   public void AddLevelPlaylist(string level_name, string[] song_names, bool shuffle = true) {
      Playlist playlist = new Playlist(song_names, shuffle, "");
      level_playlists[level_name] = playlist;
   }

   /// <summary>
   /// Priority is the level playlist, then the theme playlist, then a theme sharing the theme
   /// name's first word, compared case-insensitively, then the generic list. A song starts only
   /// when the chosen playlist differs from the last one used, so repeated calls within the same
   /// playlist keep the current song.
   /// </summary>
   public void PlayNextSong(string current_theme, string current_level) {
      Playlist playlist = null;
      string song = "";
      if (theme_playlists.ContainsKey(current_theme)) {
         playlist = theme_playlists[current_theme];
      }
      if (level_playlists.ContainsKey(current_level)) {
         playlist = level_playlists[current_level];
      }
      if (playlist == null) {
         // E.g. theme "Forest Night" without a playlist can borrow the one of "forest day";
         // current_theme is switched so the music path points into that theme's folder.
         string first_word = GetFirstWord(current_theme).ToLower();
         foreach (string name in Main.themes.GetNames()) {
            if (GetFirstWord(name).ToLower() == first_word) {
               if (theme_playlists.ContainsKey(name)) {
                  playlist = theme_playlists[name];
                  current_theme = name;
                  break;
               }
            }
         }
      }
      if (playlist == null) {
         playlist = generic_playlist;
      }
      if (current_playlist != playlist) {
         song = playlist.GetNextItem();
         PlaySong("Assets/themes/"+current_theme+"/music/"+song);
      }
         
      current_playlist = playlist;
   }

   /// <summary>
   /// Forgetting the last playlist makes the next PlayNextSong call start a song.
   /// </summary>
   public void DefinitelyPlayNextSong() {
      current_playlist = null;
   }

   private string GetFirstWord(string str) {
      int index = str.IndexOf(" ");
      if (index == -1)
         return str;
      Debug.Log("Get first word: "+str.Substring(0, index).Trim());
      return str.Substring(0, index).Trim();
   }
   
   /// <summary>
   /// Resetting the loader drops any song still queued; the path doubles as the asset key that
   /// SongLoaded reads back.
   /// </summary>
   public void PlaySong(string id) {
      asset_loader.Reset();
      Debug.Log("Jukebox loading "+id+"...");
      cur_song_id = id;
      asset_loader.Load<AudioClip>(id, id);
      asset_loader.Start();
   }

   public void SongLoaded() {
      player.clip = asset_loader.Get<AudioClip>(cur_song_id);
      player.Play();
      Debug.Log("...Jukebox playing "+cur_song_id);
      if (player.volume != volume) {
         Debug.Log("Volume: "+player.volume+" not current volume: "+volume);
      }
      RestoreVolume();
   }

   public void Stop() {
      player.Stop();
   }

   public void SetVolume(float percent) {
      player.volume = percent;
      volume = percent;
      volume_tween.Stop();
   }

   /// <summary>
   /// Ignored when the requested level is above the stored volume, so a dip can only lower the
   /// music.
   /// </summary>
   public void DipVolume(float percent) {
      if (volume < percent)
         return;
      volume_tween.Start(player.volume, percent);
   }

   public void RestoreVolume() {
      volume_tween.Start(player.volume, volume);
   }

   public void PlaySound(string id) {
      effects.PlayOneShot(Main.global_assets.Get<AudioClip>("sfx/"+id));
   }

   public void StopSounds() {
      effects.Stop();
   }
}
