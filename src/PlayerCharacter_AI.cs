/*
 * Drives a computer-controlled character by pressing buttons on its own PlayerController, the same
 * way a human's input would. Update runs the base character logic, then either a scripted menu
 * walk or, in game mode, a per-frame routine. That routine ticks the timers, releases timed
 * buttons, picks the nearest other character as opponent and runs the handler for the current
 * state: hunt, sweep, avoid, danger or confused. State handlers steer through SetDir and Jump and
 * call Navigate, which reads the shared static ai_maps tile layers to jump walls, ledges and gaps
 * and to turn away from death zones. Timers set the pace of turns and jump holds, and the
 * difficulty setting read in the constructor changes that pace.
 */
using UnityEngine;

public class PlayerCharacter_AI : PlayerCharacter
{
    /// <summary>
    /// Shared by every AI instance; Navigate reads it on each game frame, so it must be set before
    /// any AI runs in GAME mode.
    /// </summary>
    public static AiMaps ai_maps; //Set when loading in new level
    int ai_index;

    public enum Difficulty
    {
        VERY_EASY,
        EASY,
        NORMAL,
        HARD,
        VERY_HARD
    }
    Difficulty difficulty = Difficulty.NORMAL;
    /// <summary>
    /// MENU runs the scripted walk in MenuBehaviour, GAME runs GameBehaviour, and WAITING does
    /// nothing beyond the base update.
    /// </summary>
    public enum Mode
    {
        MENU,
        WAITING,
        GAME
    }
    Mode mode;

    enum GameState
    {
        HUNT, //Target a player to kill in the middle of the screen
        SWEEP, //Sweep to the other side of the screen, ignoring the target
        AVOID, //Run away from player
        DANGER, //Run away from instant death
        CONFUSED //Periodically run in the wrong direction
    }
    GameState game_state;

    /// <summary>
    /// Values serve as indexes into jump_strengths and as the cell values of the AI jump maps read
    /// by ApplyMapJumpTime.
    /// </summary>
    enum JumpSize
    {
        NONE,
        SMALL,
        MED,
        LARGE
    }

    /// <summary>
    /// h_dir is 1 for right, -1 for left and 0 for no horizontal input. v_dir is 1 when the target
    /// is lower on screen (larger y) and -1 when it is higher.
    /// </summary>
    float h_dir = 0;
    float v_dir = 0;

    /// <summary>
    /// max_h_amount holds the furthest x reached in the current direction; TurnIfNoProgress
    /// compares the sprite's x against it.
    /// </summary>
    float max_h_no_progress_time = 1f;
    float max_h_amount = 2;
    Timer timer_no_h_progress;

    PlayerCharacter opponent;

    float v_dist;
    float h_dist;
    float opponent_distance;

    float reaction_time = 0.25f;
    /// <summary>
    /// Seconds to hold JUMP for each JumpSize; NONE holds for zero seconds.
    /// </summary>
    float[] jump_strengths = { 0, 0.025f, 0.2f, 1}; //Index corresponds with jump size (none, small, med, large)
    Timer timer_turn_delay;
    /// <summary>
    /// -1 means confusion is off; only the easy and very easy settings give these fields real
    /// values.
    /// </summary>
    float confused_frequency = -1f;
    float confused_duration = -1f;
    Timer timer_confused_frequency;
    Timer timer_confused_duration;
    float no_jumping = -1f;
    Timer timer_no_jumping;

    Timer timer_avoid;
    Timer timer_jump_hold;
    Timer timer_unstuck;
    Timer timer_drop_release;
    Timer timer_gap_jump;

    Timer timer_min_sweep_duration;

    /// <summary>
    /// In pixels: an attack jump is SMALL when the opponent is within 40 px horizontally and at
    /// most 24 px lower, otherwise it is MED.
    /// </summary>
    float small_jump_h_kill_dist = 40;
    float small_jump_v_kill_dist = 24;
    float avoid_delay = 1.0f;
    float unstuck_delay = 5;
    /// <summary>
    /// Pixel window on each axis in which an opponent counts as within attack range.
    /// </summary>
    float attack_v_diff = 48;
    float attack_h_diff = 48;

    bool h_dir_no_progress;

    Vector2 check_pos = new Vector2(0, 0);
    float wall_look_ahead_dist = 16;
    bool debug_output;

    int stage = 0;

    public PlayerCharacter_AI(Material mat, TextAsset anim_data, int animal_type = 0, int colour = 0)
        :base (mat, anim_data, animal_type, colour)
    {
        debug_output = Main.settings.GetBool("ai log");
        // A plain PlayerController with no device behind it, so only this class's SetPressed calls
        // move the character.
        player_controller = new PlayerController();

        // Built with the default reaction_time; SetDir restarts it with whatever value the
        // difficulty switch below sets.
        timer_turn_delay = new Timer(reaction_time, false);
        timer_confused_frequency = new Timer(confused_frequency, false);
        timer_confused_frequency.Stop();
        timer_confused_duration = new Timer(confused_duration, false);
        timer_confused_duration.Stop();

        timer_no_jumping = new Timer(no_jumping, false);

        timer_avoid = new Timer(avoid_delay, false);
        timer_unstuck = new Timer(unstuck_delay, false);
        timer_jump_hold = new Timer(jump_strengths[(int)JumpSize.LARGE], false);
        timer_no_jumping.Stop();
        timer_jump_hold.Stop();
        timer_drop_release = new Timer(1f, false);

        timer_no_h_progress = new Timer(max_h_no_progress_time, false);
        timer_no_h_progress.Stop();

        timer_gap_jump = new Timer(0.015f, false);
        timer_gap_jump.Stop();

        timer_confused_frequency.Stop();

        timer_min_sweep_duration = new Timer(1f, false);

        // An unrecognised setting keeps NORMAL difficulty but also the field default reaction_time
        // of 0.25 s, not the 0.6 s of the "normal" case.
        switch (Main.settings.Get("ai level").ToLower())
        {
            default:
                break;
            case "very hard":
                Debug_Log("Difficulty: VERY HARD");
                difficulty = Difficulty.VERY_HARD;
                reaction_time = 0.05f;
                break;
            case "hard":
                Debug_Log("Difficulty: HARD");
                difficulty = Difficulty.HARD;
                reaction_time = 0.25f;
                break;
            case "normal":
                Debug_Log("Difficulty: NORMAL");
                difficulty = Difficulty.NORMAL;
                reaction_time = 0.6f;
                break;
            case "easy":
                Debug_Log("Difficulty: EASY");
                difficulty = Difficulty.EASY;
                reaction_time = 1;
                // The easy levels start the confusion countdown. On easy the first confusion comes
                // after 5 s; each one then lasts 0.5 to 1 s and the next starts 0.5 to 5 s later.
                confused_frequency = 5.0f;
                confused_duration = 1;
                timer_confused_frequency.Restart(confused_frequency);
                break;
            case "very easy":
                Debug_Log("Difficulty: VERY EASY");
                difficulty = Difficulty.VERY_EASY;
                reaction_time = 2;
                confused_frequency = 0.5f;
                confused_duration = 5.0f;
                timer_confused_frequency.Restart(confused_frequency);
                break;

        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        switch (mode)
        {
            case Mode.MENU:
                MenuBehaviour(deltaTime);
                break;
            case Mode.GAME:
                GameBehaviour(deltaTime);
                break;
        }
    }

    /// <summary>
    /// Scripted menu walk: run right past x 380, hold DROP until below y 180, then walk left and
    /// stop at a colour-dependent x before switching to WAITING.
    /// </summary>
    void MenuBehaviour(float deltaTime)
    {
        switch (stage)
        {
            case 0:
                player_controller.SetPressed(PlayerController.Button.RIGHT, true);
                if (sprite.x > 380)
                {
                    player_controller.SetPressed(PlayerController.Button.RIGHT, false);
                    player_controller.SetPressed(PlayerController.Button.DROP, true);
                    stage++;
                }
                break;
            case 1:
                drop_through_platform = true;
                previous_tile_height = 100;
                if (sprite.y > 180)
                {
                    player_controller.SetPressed(PlayerController.Button.DROP, false);
                    player_controller.SetPressed(PlayerController.Button.LEFT, true); 
                    stage++;
                }
                break;
            case 2:
                player_controller.SetPressed(PlayerController.Button.LEFT, true);
                // Stopping points are 8 px apart per colour; colour 3 stops once x is below 340,
                // so the AIs stop at different places.
                if (sprite.x < 316 + colour * 8)
                {
                    player_controller.SetPressed(PlayerController.Button.LEFT, false);
                    mode = Mode.WAITING;
                }
                break;
        }
    }

    void GameBehaviour(float deltaTime)
    {
        //Update all timers
        timer_no_jumping.Update(deltaTime);
        timer_avoid.Update(deltaTime);
        timer_jump_hold.Update(deltaTime);
        timer_turn_delay.Update(deltaTime);
        timer_unstuck.Update(deltaTime);
        timer_drop_release.Update(deltaTime);
        timer_no_h_progress.Update(deltaTime);
        timer_gap_jump.Update(deltaTime);
        timer_min_sweep_duration.Update(deltaTime);
        // The frequency timer only ticks on easy and very easy, where confused_frequency is no
        // longer -1.
        if(confused_frequency != -1)
        {
            timer_confused_frequency.Update(deltaTime);
        }
        
        //Let go of drop button
        if (timer_drop_release.JustExpired())
        {
            Drop(false);
        }

        //Let go of space bar
        if (timer_jump_hold.JustExpired())
        {
            player_controller.SetPressed(PlayerController.Button.JUMP, false);
        }

        //Stop avoiding
        if (timer_avoid.JustExpired())
        {
            Debug_Log("...finished avoiding.");
        }

        //Go confused
        if (timer_confused_frequency.JustExpired())
        {
            ChangeGameplayState(GameState.CONFUSED);
        }

        //Basic target decider (closest)
        opponent = GetClosest();
        // With no opponent found the AI requests CONFUSED; otherwise h_dist and v_dist hold this
        // frame's absolute pixel gaps.
        if(opponent != null)
        {
            h_dist = Mathf.Abs(opponent.GetX() - sprite.x);
            v_dist = Mathf.Abs(opponent.GetY() - sprite.y);
        }
        else
        {
            ChangeGameplayState(GameState.CONFUSED);
        }

        switch (game_state)
        {
            case GameState.HUNT:
                GameState_Hunt(deltaTime);
                break;
            case GameState.SWEEP:
                GameState_Sweep(deltaTime);
                break;
            case GameState.AVOID:
                GameState_Avoid(deltaTime);
                break;
            case GameState.DANGER:
                GameState_Danger(deltaTime);
                break;
            case GameState.CONFUSED:
                GameState_Confused(deltaTime);
                break;
        }
    }

    void GameState_Hunt(float deltaTime)
    {
        if (opponent == null)
            return;

        //Facing the direction with most likely target
        v_dir = opponent.GetY() > sprite.y ? 1 : -1;
        // SetDir may refuse while the turn delay runs, so the AI re-aims at the opponent at most
        // once per reaction_time.
        SetDir(opponent.GetX() > sprite.x ? 1 : -1);

        //Attack jump if close horizontally and above vertically
        if (h_dist <= attack_h_diff && v_dist < attack_v_diff && CanJump()) 
        {
            bool jump = true;
            // Easy and very easy AIs hold back their attack jumps.
            if((int)difficulty <= (int)Difficulty.EASY)
            {
                jump = false;
                if (timer_no_jumping.Expired())
                {
                    jump = true;
                }
                if (timer_no_jumping.Running())
                {
                    timer_no_jumping.Restart(UnityEngine.Random.Range(0.1f, no_jumping));
                }
                
            }
            if (jump)
            {
                // h_dist 30 with the opponent 10 px lower gives SMALL; h_dist 45 gives MED
                // whatever the height.
                JumpSize j_size = (h_dist <= small_jump_h_kill_dist && opponent.GetY() - GetY() <= small_jump_v_kill_dist)
                   ? JumpSize.SMALL : JumpSize.MED;
                Jump(j_size);
                Debug_Log("AI attack! height " + j_size);
            }
            
        }

        //If too far away, enter to sweep mode:
        if(h_dist < width && v_dist > attack_v_diff)
        {
            Debug_Log("Too far vertically, going to sweep: " + v_dist);
            ChangeGameplayState(GameState.SWEEP);
        }

        // Defend may switch the state to AVOID, and Navigate then acts on the direction set this
        // frame.
        Defend();

        Navigate();

        TurnIfNoProgress();
    }

    void GameState_Sweep(float deltaTime)
    {
        if (opponent == null)
            return;

        // Bounces between x 16 and x 464, whatever the opponent's horizontal position.
        if(sprite.x > 464)
        {
            SetDir(-1);
        }
        if(sprite.x < 16)
        {
            SetDir(1);
        }

        v_dir = opponent.GetY() < GetY() ? -1 : 1;

        if(v_dir < 0) //Look for opponent above while heading up
        {
            // How far the opponent is above; overwritten by the absolute v_dist next frame.
            v_dist = GetY() - opponent.GetY();
            // Leaves for HUNT only once the opponent is 0 to 48 px above and the minimum sweep
            // time has passed.
            if(v_dist >= 0f && v_dist <= attack_v_diff && !timer_min_sweep_duration.Running())
            {
                Debug_Log("Exit sweep while heading up, v_dist: " + v_dist + " less than " + attack_v_diff);
                ChangeGameplayState(GameState.HUNT);
            }
        }
        else //Look for opponent below while heading down
        {
            // An opponent less than 48 px below, or anywhere above, counts as reached, but the
            // switch waits until this character is on the ground.
            if(opponent.GetY() - GetY() < attack_v_diff)
            {
                if(move_mode == Movement.GROUND && !timer_min_sweep_duration.Running()) //Only change if on ground
                {
                    Debug_Log("Exit sweep while heading down.");
                    ChangeGameplayState(GameState.HUNT);
                }
            }
        }

        TurnIfNoProgress();
        Defend();
        Navigate();
    }

    void GameState_Avoid(float deltaTime)
    {
        // Faces away from the attacker, subject to the same turn delay as any other SetDir call.
        SetDir(opponent.GetX() > sprite.x ? -1 : 1); //Face opposite of attacker
        // HUNT resumes when timer_avoid runs out; ChangeGameplayState restarts it with avoid_delay
        // on entry to AVOID.
        if(timer_avoid.JustExpired())
        {
            ChangeGameplayState(GameState.HUNT);
        }
        TurnIfNoProgress();
        Navigate();
    }

    void GameState_Confused(float deltaTime)
    {
        // The duration timer only ticks while in this state, and nothing steers here apart from
        // the timed button releases in GameBehaviour.
        timer_confused_duration.Update(deltaTime);
        if (timer_confused_duration.JustExpired())
        {
            // Assigned directly because ChangeGameplayState ignores every request while the state
            // is CONFUSED.
            game_state = GameState.HUNT;
            // The next confusion starts between 0.5s and confused_frequency from now.
            float new_confused_start = UnityEngine.Random.Range(0.5f, confused_frequency);
            timer_confused_frequency.Restart(new_confused_start);
            Debug_Log("...finished confused. Next one in " + new_confused_start);
        }
    }

    /// <summary>
    /// On the ground the escape is a LARGE jump; in the air it is an immediate turn that ignores
    /// the reaction delay.
    /// </summary>
    void AvoidDanger()
    {
        Debug_Log("Avoid Danger");
        if (GetMoveMode() == Movement.GROUND)
        {
            Jump(JumpSize.LARGE);
        }
        else
        {
            TurnAround(true);
        }
        timer_avoid.Restart(0);
        // Navigate skips the death-zone check while in DANGER, so this is not triggered again on
        // each frame until timer_avoid expires.
        ChangeGameplayState(GameState.DANGER);
    }

    void GameState_Danger(float deltaTime)
    {
        if (timer_avoid.JustExpired()) //This timer is used to measure time air-walking, during this time avoid other danger zones
        {
            ChangeGameplayState(GameState.HUNT);
        }

        Defend();
        Navigate();
    }

    /// <summary>
    /// While CONFUSED every request is dropped, which also stops repeated CONFUSED requests from
    /// restarting the duration timer; only GameState_Confused leaves that state.
    /// </summary>
    void ChangeGameplayState(GameState state)
    {
        if (game_state == GameState.CONFUSED)
        {
            return;
        }

        Debug_Log("Changing state: "+state);
        game_state = state;

        switch (state)
        {
            case GameState.AVOID:
                timer_avoid.Restart(avoid_delay);
                break;
            case GameState.CONFUSED:
                float period = UnityEngine.Random.Range(0.5f, confused_duration);
                timer_confused_duration.Restart(period);
                Debug_Log(colour+" being confused for "+period+" seconds.");
                // Releases both direction buttons at once, bypassing the reaction delay.
                SetDir(0, true);
                break;
            case GameState.SWEEP:
                timer_min_sweep_duration.Restart(0);
                break;
            case GameState.DANGER:

                break;
        }
    }

    /// <summary>
    /// Switches to AVOID when the opponent is within 48 px horizontally, higher on screen and not
    /// on the ground.
    /// </summary>
    void Defend()
    {
        if (opponent == null)
            return;
        
        if(h_dist < attack_h_diff) //Close horizontally
        {
            if(opponent.GetY() < sprite.y) //Over head height
            {
                if(opponent.GetMoveMode() != Movement.GROUND) //In the air
                {
                    ChangeGameplayState(GameState.AVOID);
                }
            }
        }
    }

    void Navigate()
    {
        //Find wall ahead
        check_pos.x = center_check_point.x + wall_look_ahead_dist * h_dir;
        check_pos.y = collision_rect.bottom_edge - 1;

        // The look-ahead point is 16 px ahead in the facing direction, one pixel above the
        // collision box's bottom edge.
        int block_lookahead = ai_maps.AI_death_zones.GetBlockAtPixel((int)check_pos.x, (int)check_pos.y);

        if (block_lookahead == 1 && game_state != GameState.DANGER) //If death zone block found
        {
            AvoidDanger();
            return;
        }

        // Map jumps only fire while grounded or floating and not already holding JUMP, so each
        // jump runs to the end of its hold time before another can start.
        if (CanJump())
        {
            if (h_dir > 0) //Moving right
            {
                ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_wall_jump_right_zones);
            }
            else if (h_dir < 0)
            {
                ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_wall_jump_left_zones);
            }

            //Wall hugging
            if (move_mode == Movement.FLOATING)
            {
                if (h_dir > 0) //Moving right
                {
                    ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_wall_jump_right_zones);
                }
                else if (h_dir < 0)
                {
                    ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_wall_jump_left_zones);
                }
            }
            
            // Platform, ledge and gap jumps are only tried while the target is higher on screen.
            if(v_dir < 0)
            {
                //Jump on platforms
                if (ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_platform_jump_zones))
                {
                    // After a platform jump both direction buttons are released, so no horizontal
                    // input is held during the jump.
                    h_dir = 0;
                    player_controller.SetPressed(PlayerController.Button.RIGHT, false);
                    player_controller.SetPressed(PlayerController.Button.LEFT, false);
                }

                //Jump off ledges
                if (h_dir > 0) //Moving right
                {
                    ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_ledge_jump_right_zones);
                }
                else if(h_dir < 0)
                {
                    ApplyMapJumpTime(center_check_point.x, center_check_point.y, ai_maps.AI_ledge_jump_left_zones);
                }

                //Check for no ground, i.e. about to fall down
                if (!Main.block_properties.GetProperty(Main.level_data.GetBlockAtPixel((int)check_pos.x,
                    (int)check_pos.y + Main.TILE_SIZE_PX), BlockProperties.Property.STANDABLE))
                {// If ground is not found below next step
                    timer_gap_jump.Restart(0); //Restart gap jump timer
                }
                // A missing standable block one tile below the look-ahead point restarts
                // timer_gap_jump; the LARGE jump fires when that timer expires.
                if (timer_gap_jump.JustExpired())
                {
                    Jump(JumpSize.LARGE);
                }
                
            }


            //Drop through platform if want to go down
            if (v_dir>0 && (ground_flags & BlockProperties.Property.PLATFORM) != 0)
        {
            // Drop presses DROP, and GameBehaviour releases it when timer_drop_release expires.
            Drop(true);
        }
    }
}

    /// <summary>
    /// Reads the map cell under the given pixel and takes any nonzero value as a JumpSize, so cells
    /// must hold 1 to 3 to index jump_strengths. Returns whether a jump was started.
    /// </summary>
    bool ApplyMapJumpTime(int x, int y, LevelData_Ai map)
    {
        int index = map.GetBlockAtPixel(x, y);
        Debug_LogMapJump(map, index, x, y);
        if (index != 0)
        {
            Jump((JumpSize)index);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Identifies the map by reference against the ai_maps layers and logs the pixel position as
    /// tile coordinates.
    /// </summary>
    void Debug_LogMapJump(LevelData_Ai map, int index, int x, int y)
    {
        if (index == 0)
        {
            return;
        }
        string target_map = "";
        if(map == ai_maps.AI_ledge_jump_left_zones)
        {
            target_map = "ledge left";
        }
        if (map == ai_maps.AI_ledge_jump_right_zones)
        {
            target_map = "ledge right";
        }
        if (map == ai_maps.AI_wall_jump_left_zones)
        {
            target_map = "wall left";
        }
        if (map == ai_maps.AI_wall_jump_right_zones)
        {
            target_map = "wall right";
        }
        if (map == ai_maps.AI_platform_jump_zones)
        {
            target_map = "platform";
        }
        Debug_Log("Map jump: " + target_map + ", height: " + index + " x:" + x / Main.TILE_SIZE_PX + " y:" + y / Main.TILE_SIZE_PX);
    }

    /// <summary>
    /// Starts from 1000 px, so characters that far away or further are ignored; skips itself and
    /// disabled characters, and returns null when none qualify.
    /// </summary>
    PlayerCharacter GetClosest()
    {
        float closest_dist = 1000;
        float dist;
        PlayerCharacter closest_player = null;

        PlayerCharacter character;

        for (int i = 0; i < Main.player_character_manager.player_characters.Count; i++)
        {
            character = Main.player_character_manager.player_characters[i];

            if (character == this || character.IsDisabled())
                continue;

            dist = Vector2.Distance(character.GetPos(), pos);
            if (dist < closest_dist)
            {
                closest_dist = dist;
                closest_player = character;
            }
        }

        return closest_player;
    }

    /// <summary>
    /// Presses JUMP now; GameBehaviour releases it when timer_jump_hold expires, so MED holds for
    /// 0.2 s and LARGE for 1 s.
    /// </summary>
    void Jump(JumpSize strength_index)
    {
        Debug_Log("Jumping for " + jump_strengths[(int)strength_index]);
        timer_jump_hold.Restart(jump_strengths[(int)strength_index]);
        player_controller.SetPressed(PlayerController.Button.JUMP, true);
    }

    /// <summary>
    /// Negates h_dir, so an AI with h_dir 0 stays at 0.
    /// </summary>
    bool TurnAround(bool immediate = false)
    {
        return SetDir(h_dir * -1, immediate);
    }

    /// <summary>
    /// Returns false and changes nothing while the turn delay is running, unless immediate is set.
    /// </summary>
    bool SetDir(float dir, bool immediate = false)
    {
        if(timer_turn_delay.Expired() == false && immediate == false)
        {
            return false;
        }
        h_dir = dir;
        timer_turn_delay.Restart(reaction_time);
        // Both buttons are released first because PlayerController ignores a LEFT press while
        // RIGHT is held, and the reverse.
        player_controller.SetPressed(PlayerController.Button.RIGHT, false);
        player_controller.SetPressed(PlayerController.Button.LEFT, false);
        // Any dir other than 1 or -1, such as 0, leaves both direction buttons released.
        switch (h_dir)
        {
            case (1):
                player_controller.SetPressed(PlayerController.Button.RIGHT, true);
                break;
            case (-1):
                player_controller.SetPressed(PlayerController.Button.LEFT, true);
                break;
        }
        return true;
    }

    /// <summary>
    /// Also false while JUMP is still held, which keeps a map jump from restarting a hold in
    /// progress.
    /// </summary>
    bool CanJump()
    {
        return (move_mode == Movement.GROUND || move_mode == Movement.FLOATING) && !timer_jump_hold.Running();
    }

    /// <summary>
    /// Progress means beating max_h_amount, the furthest x reached in the current direction. A
    /// frame with a new best records it and stops the timer; otherwise the timer starts, and when
    /// it expires the AI turns around and requests SWEEP.
    /// </summary>
    void TurnIfNoProgress()
    {
        h_dir_no_progress = false;
        if (h_dir > 0)
        {
            h_dir_no_progress = sprite.x <= max_h_amount;
        }
        else if (h_dir < 0)
        {
            h_dir_no_progress = sprite.x >= max_h_amount;
        }

        if (h_dir_no_progress && !timer_no_h_progress.Running())
        {
            timer_no_h_progress.Restart(0);
        }

        if (h_dir_no_progress == false)
        {
            max_h_amount = sprite.x;
            timer_no_h_progress.Stop();
        }

        if (timer_no_h_progress.JustExpired())
        {
            Debug_Log("No H progress, entering sweep mode.");
            TurnAround();
            ChangeGameplayState(GameState.SWEEP);
        }
    }

    /// <summary>
    /// Pressing also restarts timer_drop_release, whose expiry in GameBehaviour calls Drop(false).
    /// </summary>
    void Drop(bool press)
    {
        if (press)
        {
            player_controller.SetPressed(PlayerController.Button.DROP, true);
            timer_drop_release.Restart(0f);
        }
        else
        {
            player_controller.SetPressed(PlayerController.Button.DROP, false);
        }
    }

    /// <summary>
    /// Clears drop-through and the controller's edge flags so nothing carries over from the
    /// previous mode; entering GAME requests HUNT.
    /// </summary>
    public void SetMode(Mode new_mode)
    {
        Debug_Log("Set mode " + new_mode);
        mode = new_mode;
        drop_through_platform = false;
        player_controller.ResetPressed();

        if(mode == Mode.GAME)
        {
            ChangeGameplayState(GameState.HUNT);
        }
    }

    public Mode GetMode()
    {
        return mode;
    }

    /// <summary>
    /// Output depends on the "ai log" setting read in the constructor.
    /// </summary>
    void Debug_Log(string text)
    {
        if (debug_output)
        {
            Debug.Log(text);
        }
    }
}
