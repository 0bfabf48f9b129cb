/*
 * Keeps the list of player characters, human-driven and AI, and hands them out to controllers as
 * players join. A character's index field mirrors its list position: it is set on creation and
 * renumbered by UpdatePlayerIndexes after every removal. Colours 0 to 7 are handed out so that no
 * two characters share one while a free colour remains. Update and Render forward to each active,
 * non-disabled character, and PlayerCharacter_AI reads player_characters directly to find its
 * opponents.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCharacterManager
{
    /// <summary>
    /// Public because PlayerCharacter_AI.GetClosest scans it directly; the order of entries defines
    /// each character's index.
    /// </summary>
    public List<PlayerCharacter> player_characters;
    Material material;
    private TextAsset anims;

    public PlayerCharacterManager(Material mat, TextAsset anim_data)
    {
        player_characters = new List<PlayerCharacter>();
        material = mat;
        anims = anim_data;
    }

    /// <summary>
    /// Calls Destroy on each character but leaves them all in the list.
    /// </summary>
    public void Destroy()
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            player_characters[i].Destroy();
        }
    }

    /// <summary>
    /// Joiners get new characters up to TOTAL_PLAYERS. After that a joiner takes the first character
    /// with no controller, or failing that the one idle longest.
    /// </summary>
    public PlayerCharacter AssignControllerToNewPlayer(PlayerController pc)
    {
        if (player_characters.Count < Main.TOTAL_PLAYERS)
        {
            int animal_type = player_characters.Count % 1;
            // The new character takes the lowest colour not yet in use, found by GetFreeColour.
            PlayerCharacter new_player = new PlayerCharacter(material, anims, animal_type, GetFreeColour());
            new_player.AssignController(pc);
            new_player.active = true;
            // Index is set before Add, so it equals the position the character is about to take in
            // the list.
            new_player.index = player_characters.Count;
            player_characters.Add(new_player);
            return new_player;
        }
        else
        {
            //Use first inactive, disabled player
            for (int i = 0; i < player_characters.Count; i++)
            {
                PlayerCharacter player = player_characters[i];
                if (player.GetController() == null)
                {
                    player.AssignController(pc);
                    player.active = true;
                    return player;
                }
            }

            // Picks the character with the largest TimeSinceLastMoved; the strict greater-than
            // keeps the earliest in list order on a tie.
            PlayerCharacter player_to_take_over = null;

            //Replace last used controller
            for (int i = 0; i < player_characters.Count; i++)
            {
                PlayerCharacter player = player_characters[i];

                if (player_to_take_over == null ||
                       player.TimeSinceLastMoved() > player_to_take_over.TimeSinceLastMoved())
                {
                    player_to_take_over = player;
                }
            }

            if (player_to_take_over == null)
            {
                Debug.Log("Error: Can't assign player controller \"" + pc.GetName() + "\" to any player!");
            }

            Debug.Log("Zero free players, assigning \"" + pc.GetName() + "\" to a dormant player.");
            player_to_take_over.AssignController(pc);
            player_to_take_over.active = true;
            return player_to_take_over;
        }
    }

    /// <summary>
    /// Characters that are inactive or report IsDisabled are skipped here and in Render.
    /// </summary>
    public void Update(float deltaTime)
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            if (player_characters[i].active && !player_characters[i].IsDisabled())
            {
                player_characters[i].Update(deltaTime);
            }
        }
    }

    public void Render()
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            if (player_characters[i].active && !player_characters[i].IsDisabled())
            {
                player_characters[i].Render();
            }
        }
    }

    /// <summary>
    /// Returns null for any index at or past Count.
    /// </summary>
    public PlayerCharacter GetPlayerByIndex(int index)
    {
        if (index < player_characters.Count)
        {
            return player_characters[index];
        }
        return null;
    }

    /// <summary>
    /// Compares by reference and returns -1 when the character is not in the list.
    /// </summary>
    public int GetPlayerIndex(PlayerCharacter player)
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            if(player_characters[i] == player)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Passing true deactivates every controller, so their SetPressed and ProcessInput calls become
    /// no-ops; each character must have a controller here, since GetController's result is used
    /// without a check.
    /// </summary>
    public void LockPlayers(bool b)
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            player_characters[i].GetController().SetActive(!b);
        }
    }

    /// <summary>
    /// Returns null once the list holds TOTAL_PLAYERS characters. An AI gets a random free colour
    /// and is not given a controller here, because PlayerCharacter_AI builds its own.
    /// </summary>
    public PlayerCharacter_AI AddAi()
    {
        if(player_characters.Count >= Main.TOTAL_PLAYERS)
        {
            return null;
        }
        else
        {
            PlayerCharacter_AI ai = new PlayerCharacter_AI(material, anims, 0, GetRandomFreeColour());

            ai.active = true;
            ai.index = player_characters.Count;


            player_characters.Add(ai);

            return ai;
        }
    }

    /// <summary>
    /// Scans colours 0 to 7 in order and returns the first that no character uses; with colours 0,
    /// 1 and 3 taken it returns 2.
    /// </summary>
    int GetFreeColour()
    {
        for (int i = 0; i < 8; i++)
        {
            bool can_use = true;
            for (int j = 0; j < player_characters.Count; j++)
            {
                if(i == player_characters[j].colour)
                {
                    can_use = false;
                    break;
                }
            }
            if(can_use == true)
            {
                return i;
            }
        }

        return 0; //Shouldn't get here
    }

    /// <summary>
    /// Draws colours 0 to 7 at random until one is unused; after 1000 draws it stops and returns
    /// the last draw, even if that colour is taken.
    /// </summary>
    int GetRandomFreeColour()
    {
        bool colour_taken = true;
        int colour = 0;
        int safety = 0;
        while (colour_taken)
        {
            colour = Main.random.Next(0, 8);
            colour_taken = false;
            for (int j = 0; j < player_characters.Count; j++)
            {
                if (colour == player_characters[j].colour)
                {
                    colour_taken = true;
                    break;
                }
            }
            safety++;
            if (safety > 1000)
                break;
        }
        return colour;
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift entries not yet visited, then renumbers the
    /// survivors.
    /// </summary>
    public void RemoveUnassigned()
    {
        for (int i = player_characters.Count - 1; i >= 0; i--)
        {
            if(player_characters[i].GetController() == null)
            {
                player_characters.RemoveAt(i);
            }
        }
        UpdatePlayerIndexes();
    }

    /// <summary>
    /// Keeps each character's index equal to its list position after removals.
    /// </summary>
    void UpdatePlayerIndexes()
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            player_characters[i].index = i;
        }
    }

    /// <summary>
    /// Same backward removal as RemoveUnassigned, but by type, so human characters stay in the
    /// list.
    /// </summary>
    public void RemoveAi()
    {
        for (int i = player_characters.Count - 1; i >= 0; i--)
        {
            if (player_characters[i] is PlayerCharacter_AI)
            {
                player_characters.RemoveAt(i);
            }
        }
        UpdatePlayerIndexes();
    }

    /// <summary>
    /// Only PlayerCharacter_AI entries are affected; human characters are skipped.
    /// </summary>
    public void SetAiMode(PlayerCharacter_AI.Mode mode)
    {
        for (int i = 0; i < player_characters.Count; i++)
        {
            if (player_characters[i] is PlayerCharacter_AI)
            {
                PlayerCharacter_AI ai_player = (PlayerCharacter_AI)player_characters[i];
                ai_player.SetMode(mode);
            }
        }
    }

    
}
