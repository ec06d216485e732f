/*
 * Holds the story being read, with its variables and history, and handles starting, continuing,
 * resetting and advancing chapters. Each entry point fills those three fields, either from a
 * GameController checkpoint or fresh. It then switches to the chat view and passes them to
 * Chat.BeginChat at the index from GetStoryNodeIndex. Most paths also save a READING checkpoint
 * and update the continue button on the start menu. Start must run before the other methods, since
 * it fetches the view and game controllers they use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class StoryController : MonoBehaviour
{
    public static StoryController instance;
    
    ViewMenuStart viewMenuStart;

    Story story;

    Sprite[] sprites;
    
    ViewController viewController;
    GameController gameController;

    /// <summary>
    /// Story variables for the current chapter; they are passed to Chat and saved in checkpoints.
    /// </summary>
    Hashtable variables;
    History history;

    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    void Start()
    {
        viewController = ViewController.instance;
        gameController = GameController.instance;

        viewMenuStart = viewController.viewMenuStart as ViewMenuStart;
    }

    public void LoadLastCheckpoint()
    {
        CheckPoint currentCheckPoint = gameController.GetCurrentCheckPoint();
        // Both checkpoint branches load the same state and show the continue button; only having
        // no checkpoint hides it.
        if (currentCheckPoint != null && currentCheckPoint.status != StoryStatus.COMPLETED)
        {
            Debug.Log("We have checkpoint, set current");
            story = currentCheckPoint.story;
            history = currentCheckPoint.history;
            variables = currentCheckPoint.variables;

            viewMenuStart.ShowContinue(true);
        }
        else if(currentCheckPoint != null)
        {
            Debug.Log("We have completed checkpoint, set current");
            story = currentCheckPoint.story;
            history = currentCheckPoint.history;
            variables = currentCheckPoint.variables;
            viewMenuStart.ShowContinue(true);
        }
        else
        {
            viewMenuStart.ShowContinue(false);
        }
    }

    public void BeginStory(Story story)
    {
        CheckPoint checkPoint = gameController.GetPreviousCheckPoint(story.Name);

        // A chapter starts from DeepClone results of the previous checkpoint's variables and
        // history, or from empty ones when there is no previous checkpoint.
        variables = checkPoint != null ? checkPoint.variables.DeepClone() : new Hashtable();
        history = checkPoint != null ? checkPoint.history.DeepClone() : new History();
        // Clearing the passage links, frame, next chapter and index makes GetStoryNodeIndex return
        // the story's start node.
        history.passageLinks = new List<PassageLink>();
        history.currentFrame = 0;
        history.nextChapter = null;
        history.index = 0;
        
        this.story = story;
        
        TelemetryParameters parameters = new TelemetryParameters();
        parameters.Add("chapter_id", story.Name);
        parameters.Add("previous_chapter_id", checkPoint != null ? checkPoint.story.Name : string.Empty);
        
        TelemetryController.instance.LogEvent("chapter_start", parameters);

        SoundController.instance.Play("Melodic/playgame");

        viewController.ChangeView(viewController.viewChat);
        viewController.ClearHistory();
        // The final true flag is passed only when a chapter starts fresh, here and in ResetStory.
        Chat.instance.BeginChat(story, variables, history, GetStoryNodeIndex(), true);

        viewMenuStart.ShowContinue(true);

        gameController.SaveCheckPoint(story, history, variables, StoryStatus.READING);
    }

    public void ContinueStory()
    {
        // With no story held, or with a completed checkpoint, a new game starts from the first
        // chapter.
        if(story == null)
        {
            OnClickNewStory();
            return;
        }

        CheckPoint currentCheckPoint = gameController.GetCheckPoint(story.Name);
        if(currentCheckPoint != null)
        {
            if(currentCheckPoint.status == StoryStatus.COMPLETED)
            {
                OnClickNewStory();
                return;
            }
        }

        SoundController.instance.Play("Melodic/playgame");
        viewController.ChangeView(viewController.viewChat);
        viewController.ClearHistory();
        viewMenuStart.ShowContinue(true);
        // Resumes from the fields held in memory, without reading the checkpoint again.
        Chat.instance.BeginChat(story, variables, history, GetStoryNodeIndex());
    }

    public void ContinueStory(Story story)
    {
        CheckPoint currentCheckPoint = gameController.GetCheckPoint(story.Name);
        if (currentCheckPoint == null)
        {
            // Without a checkpoint for this story, a new game starts from the first chapter, not
            // from this story.
            OnClickNewStory();
            return;
        }

        if(currentCheckPoint != null)
        {
            if(currentCheckPoint.status == StoryStatus.COMPLETED)
            {
                OnClickNewStory();
                return;
            }
        }

        // Unlike BeginStory, this uses the checkpoint's own objects directly, with no DeepClone.
        variables = currentCheckPoint.variables;
        history = currentCheckPoint.history;

        this.story = story;

        SoundController.instance.Play("Melodic/playgame");
        viewController.ChangeView(viewController.viewChat);
        viewController.ClearHistory();

        viewMenuStart.ShowContinue(true);
        
        Chat.instance.BeginChat(story, variables, history, GetStoryNodeIndex());
    }

    public void DebugResetCurrentStory()
    {
        ResetStory(story, true);
    }

    public void LoadDeathCheckpoint()
    {
        CheckPoint deathCheckpoint = gameController.GetDeathCheckpoint();
        if (deathCheckpoint == null)
        {
            // With no death checkpoint, the current chapter restarts from its beginning.
            ResetStory(story, true);
            return;
        }

        variables = deathCheckpoint.variables.DeepClone();

        history = deathCheckpoint.history.DeepClone();
        // The passage links go into a new list, so links added while reading do not go into the
        // death checkpoint's own list.
        history.passageLinks = new List<PassageLink>(deathCheckpoint.history.passageLinks);
        
        gameController.SaveCheckPoint(story, history, variables, StoryStatus.READING);

        viewMenuStart.ShowContinue(true);
        viewController.ChangeView(viewController.viewChat);
        Chat.instance.BeginChat(story, variables, history, GetStoryNodeIndex());
        viewController.ClearHistory();
    }
    
    public void ResetStory(Story story, bool beginChat = true)
    {
        this.story = story;

        SoundController.instance.Play("Melodic/quitgame");

        // GameController resets its progress to this chapter before the previous checkpoint is
        // read.
        gameController.ResetToChapter(story.Name);

        CheckPoint previousCheckPoint = gameController.GetPreviousCheckPoint(story.Name);

        // Rebuilds the same fresh-chapter state as BeginStory.
        variables = previousCheckPoint != null ? previousCheckPoint.variables.DeepClone() : new Hashtable();
        history = previousCheckPoint != null ? previousCheckPoint.history.DeepClone() : new History();
        history.passageLinks = new List<PassageLink>();
        history.nextChapter = null;
        history.currentFrame = 0;
        history.index = 0;

        gameController.SaveCheckPoint(story, history, variables, StoryStatus.READING);

        // Passing false for beginChat keeps the chat closed and hides the continue button.
        if (beginChat)
        {
            viewMenuStart.ShowContinue(true);
            viewController.ChangeView(viewController.viewChat);
            Chat.instance.BeginChat(story, variables, history, GetStoryNodeIndex(), true);
        }
        else
        {
            viewMenuStart.ShowContinue(false);
        }

        viewController.ClearHistory();
    }

    private int GetStoryNodeIndex()
    {
        // Indexes are zero-based: the start node, or the PID of the last visited passage, minus
        // one; a last link naming the passage with PID 5 gives 4.
        int index = story.StartNode - 1;
        if(history.passageLinks.Count > 0)
        {
            index = story.GetPassageByName(history.passageLinks[history.passageLinks.Count-1].Name).PID -1;
        }

        return index;
    }

    public void OnClickStory(Story story)
    {
        CheckPoint checkPoint = gameController.GetCheckPoint(story.Name);
        // A checkpoint must exist for the story, because its status is read without a null check.
        if(checkPoint.status == StoryStatus.READING)
        {
            ContinueStory(story);
        }
        else if(checkPoint.status == StoryStatus.COMPLETED)
        {
            // The first callback does nothing; only the second resets the chapter.
            ModalController.instance.CreateDialog("Warning!", "Progress will be lost if you restart from this chapter. Please think twice before pressing restart.", "Restart", delegate { }, delegate
            {
                ResetStory(story);
            });
        }
        else
        {
            BeginStory(story);
        }
    }

    public void NextChapter()
    {
        //get the next chapter from winning chapter
        CheckPoint nextCheckPoint = gameController.GetNextCheckPoint(story.Name);
        // Clears the death checkpoint, then starts the next checkpoint's story, with state taken
        // from its previous checkpoint.
        gameController.NullifyDeathCheckpoint();
        BeginStory(nextCheckPoint.story);
    }

    public void OnClickNewStory()
    {
        List<Story> stories = ResourceController.instance.GetStories();

        TelemetryParameters parameters = new TelemetryParameters();
        // Records 1 or 0 for whether the game has been completed, before any chapter is looked up.
        parameters.Add("has_completed", GameController.instance.HasCompleted() ? 1 : 0);
        TelemetryController.instance.LogEvent("new_game", parameters);

        foreach (Story story in stories)
        {
            if(story.Name == GameController.instance.firstChapter)
            {
                // Only the story named as the first chapter is reset; if none matches, nothing
                // more happens.
                ResetStory(story);
                return;
            }
        }
    }

    public Story GetCurrentStory()
    {
        return story;
    }

    public Hashtable GetCurrentVariables()
    {
        // Returns the live table, so a caller's changes affect the running story.
        return variables;
    }
}
