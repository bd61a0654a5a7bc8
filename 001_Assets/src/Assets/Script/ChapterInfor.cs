/*
 * Holds one chapter's data (title, brief text, comic flag and index, init and exit state maps,
 * action list) and raises its init and exit events while locked on the instance.
 * ChapterSoundResult pairs a MasterAudio play result with a fade-out timer: FadeOut records the
 * start time, ShouldStop reports when the length has passed, and Stop halts the playing variation
 * and clears the timer.
 */
using System;
using System.Collections.Generic;

#region Description
// 关于剧集的信息，可以变成xml
#endregion
public class ChapterInfor
{
	public ChapterInfor()
	{
	}
	
	public ChapterInfor(string title, string brieft)
	{
		this.Title = title;
		this.Brieft = brieft;
        this.Actions = null;
	}

    public string Title;
    public string Brieft;


    public event EventHandler OnInitEvent;
    public event EventHandler OnExitEvent;

    public bool IsComic;
    public int ComicIndex;

    public Dictionary<string, bool> InitState;
    public Dictionary<string, bool> ExitState;

    public List<ActionInfor> Actions = null;

    public void RaiseInitEvent()
    {
        lock (this)
        {
            if (OnInitEvent != null)
            {
                // Handlers get null EventArgs and run while the lock is held.
                OnInitEvent(this, null);
            }
        }
    }

    public void RaiseExitEvent()
    {
        lock (this)
        {
            if (OnExitEvent != null)
            {
                OnExitEvent(this, null);
            }
        }
    }
}

public class ChapterSoundResult
{
    public DarkTonic.MasterAudio.PlaySoundResult soundResult;
    public float startFadeOutTime;
    public float fadeOutTimeLength;
    public bool shouldFadeOut;

    public string soundName;

    public ChapterSoundResult(DarkTonic.MasterAudio.PlaySoundResult soundResult, string soundName)
    {
        this.soundResult = soundResult;
        this.shouldFadeOut = false;
        this.soundName = soundName;
    }

    public void FadeOut(float fadeOutTimeLength)
    {
        this.startFadeOutTime = UnityEngine.Time.time;
        shouldFadeOut = true;
        this.fadeOutTimeLength = fadeOutTimeLength;
    }

    public bool ShouldStop()
    {
        // Example: FadeOut(2) at time 10 makes this true from time 12 on; it stays false until
        // FadeOut is called.
        if (this.shouldFadeOut && (UnityEngine.Time.time - this.startFadeOutTime) >= this.fadeOutTimeLength)
        {
            return true;
        }
        return false;
    }

    public void Stop()
    {
        if (soundResult != null)
        {
            soundResult.ActingVariation.Stop();
        }

        // Cleared even when soundResult is null, so ShouldStop returns false until FadeOut is
        // called again.
        this.shouldFadeOut = false;
    }
}
