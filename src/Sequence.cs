/*
 * Runs a list of timed stages one after another, driven by Update with frame deltas. Starting a
 * stage restarts one shared Timer with that stage's seconds and then runs its callback. When the
 * timer expires, Update moves to the next stage: it wraps to stage 0 when looping, otherwise it
 * stops on the last stage. A stage of -1 seconds stops the timer, so the sequence waits there
 * until NextStage or SetStage is called from outside.
 */
using System.Collections.Generic;
using System.Diagnostics;

public class Sequence
{
    public delegate void Stage();
    public struct SequenceItem
    {
        public float seconds;
        public Stage callback;
        public SequenceItem(float s, Stage c = null)
        {
            seconds = s;
            callback = c;
        }
    }

    private Timer timer;
    private List<SequenceItem> stages;
    private int cur_stage;
    private bool running = false;
    private bool looping = false;

    public Sequence(bool looping = false, SequenceItem[] items = null)
    {
        this.looping = looping;
        timer = new Timer(0, false);
        if(items != null)
        {
            stages = new List<SequenceItem>(items);
        }
        else
        {
            stages = new List<SequenceItem>();
        }
        
    }

    /// <summary>
    /// stage_num only checks that stages are added in order; a mismatch is logged, but the stage is
    /// still appended at the end.
    /// </summary>
    public void AddStage(float seconds, int stage_num, Stage stage = null)
    {
        if(stage_num != stages.Count)
        {
            UnityEngine.Debug.LogError("Sequence index doesn't match");
        }
        stages.Add(new SequenceItem(seconds, stage));
    }

    public void Start()
    {
        if(stages.Count == 0) { return; }
        cur_stage = 0;
        StartStage();
    }

    private void StartStage()
    {
        running = true;

        SequenceItem item = stages[cur_stage];
        UnityEngine.Debug.Log("Stage " + cur_stage + ", seconds: " + item.seconds);
        if (item.seconds == -1)
        {
            timer.Stop();
        }
        else
        {
            timer.Restart(item.seconds);
        }

        // callback may go to next stage immediately which should be fine.
        if (item.callback != null)
        {
            item.callback();
        }
    }

    public void Update(float deltaTime)
    {
        // Skips the update while the timer is stopped, which is what holds a -1 stage in place.
        if (!running || !timer.Running()) return;

        timer.Update(deltaTime);

        if (timer.Expired())
        {
            NextStage();
        }
    }

    public bool IsRunning() => running;

    public int GetStage() => cur_stage;

    public void SetStage(int index)
    {
        cur_stage = index;
        if(cur_stage < 0)
        {
            cur_stage = 0;
        }
        if(cur_stage >= stages.Count)
        {
            cur_stage = stages.Count - 1;
        }
        StartStage();
    }
    public void NextStage()
    {
        cur_stage++;
        if (cur_stage >= stages.Count)
        {
            if(looping)
            {
                cur_stage = 0;
            }
            else
            {
                // Steps back so cur_stage stays a valid index that points at the final stage.
                cur_stage--;
                running = false;
                return; // end of sequence
            }
        }
        StartStage();
    }

    public float GetTimePercentage()
    {
        return timer.GetPercentage();
    }
}
