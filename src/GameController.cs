/*
 * Persists story progress as a binary-serialized GameData file under
 * Application.persistentDataPath and answers checkpoint queries for the other controllers.
 * ownedStories maps story name to CheckPoint and is the central state; every mutating method that
 * writes calls Save, which rewrites the whole file. Init reads other singletons, so it must run
 * after they exist. It loads stories, restores the save, adds checkpoints for unowned stories,
 * refreshes stored Story objects, then starts the story and the UI. Chapters form a chain through
 * History.nextChapter, which the history methods walk from firstChapter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;

/// <summary>
/// The on-disk snapshot that Save writes and LoadCheckPoints reads back; BinaryFormatter matches
/// fields by name and type, so changing them can stop existing files from loading.
/// </summary>
[System.Serializable]
class GameData {
	public string currentStory;
	public Hashtable ownedStories;

	public bool hasCompleted;
	public CheckPoint lastDeathCheckpoint = null;
}

/// <summary>
/// Saved state of one story: the Story object, its play History, variables and status. It is stored
/// by reference in ownedStories, so changes made through a returned CheckPoint are written on the
/// next Save.
/// </summary>
[System.Serializable]
public class CheckPoint {
	public Story story;
	public History history;
	public Hashtable variables;
	public StoryStatus status;

	public override string ToString() {
		string str = "# Story Checkpoint #";
		str += "\nName: " + this.story.Name;
		str += "\nStatus: " + this.status.ToString();
		str += "\n" + history.ToString();
		return str;
	}
}

[System.Serializable]
public class History {
	public List<PassageLink> passageLinks = new List<PassageLink>();
	public List<Bubble> bubbles = new List<Bubble>();

	public int index;
	public string activeContact = string.Empty;
	
	public int currentFrame;
	/// <summary>
	/// Name of the following story, the link that GetCheckPointHistory walks; null or a name with
	/// no checkpoint ends the chain.
	/// </summary>
	public string nextChapter;
	public SoundEffect lastPlayedMusic;
	public SoundEffect lastPlayedSoundEffect;

	public override string ToString() {
		string str = "# History #";
		foreach (var item in passageLinks) {
			str += "\n" + item.Name;
		}
		return str;
	}
}

public class GameController : MonoBehaviour {
	public static GameController instance;

	public Slider qualitySlider;

	public GraphicRaycaster raycaster;

	/// <summary>
	/// Kept apart from ownedStories; SaveDeathCheckPoint sets it, and NullifyDeathCheckpoint or
	/// ResetToChapter clear it.
	/// </summary>
	private CheckPoint lastDeathCheckpoint = null;

	// Game Data
	public string firstChapter = string.Empty;
	private string currentStoryName = string.Empty;
	private Hashtable ownedStories = new Hashtable();
	private string savedDataPath = "/game";
	/// <summary>
	/// Part of the file name, so changing it makes LoadCheckPoints find no file and start empty.
	/// </summary>
	private string savedVersion = "25";
	private string savedSuffix = ".dat";

	private bool hasCompleted = false;

	private ViewController viewController;
	private ResourceController resourceController;

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	public void Start() {
		SetQualityLevel(PlayerPrefs.GetFloat("qualityLevel", 3));
	}

	public void Init() {
		LoadingScreenController.instance.Show("Loading Checkpoints ...");

		// Global components
		this.viewController = ViewController.instance;
		this.resourceController = ResourceController.instance;

		// Load internal resources
		resourceController.LoadStories();

		// Game data
		LoadCheckPoints();

		// Must follow LoadCheckPoints so that only stories missing from the save get fresh
		// checkpoints; UpdateAllOwnedStories then replaces stored Story objects that differ from
		// the loaded ones.
		InitNewCheckpoints();
		UpdateAllOwnedStories ();

		// Start the story
		StoryController.instance.LoadLastCheckpoint();

		// Set background
		Story currentStory = StoryController.instance.GetCurrentStory();
		BackgroundController backgroundController = BackgroundController.instance;
		if (backgroundController != null && currentStory != null) {
			backgroundController.ChangeBackground(currentStory.data.steamImage);
		}

		// More games
		MoreGamesController.instance.LoadAndRender();

		Chat.instance.HandlePersistantEffects();

		// First visit
		viewController.ChangeView(viewController.viewMenuStart);

		LoadingScreenController.instance.Hide();
	}

	public void InitNewCheckpoints() {
		List<Story> stories = resourceController.GetStories();
		foreach (Story story in stories) {
			if (GetCheckPoint(story.Name) == null) {
				SaveStory(story);
			}
		}
	}

	void LoadCheckPoints() {
		string savePath = GetSavePath();
		// No file means the fields keep their defaults and InitNewCheckpoints creates every
		// checkpoint.
		if (!File.Exists(Application.persistentDataPath + savePath)) {
			return;
		}

		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Open(Application.persistentDataPath + savePath, FileMode.Open);
		GameData data;
		// The finally closes the file even when deserialization throws; the exception still
		// reaches Init.
		try {
			data = (GameData)bf.Deserialize(file);
		} finally {
			file.Close();
		}

		currentStoryName = data.currentStory;
		ownedStories = data.ownedStories;
		hasCompleted = data.hasCompleted;
		lastDeathCheckpoint = data.lastDeathCheckpoint;

		// DELETE OLD SAVE FILE THEN SAVE WITH NEW SAVE SCHEME
		if (savePath == GetSavePathForDefaultUser()) {
			DeleteSaveForDefaultUser();
			Save();
		}
	}

	// In-game logic
	public void SaveCheckPoint(Story story, History history, Hashtable variables, StoryStatus status) {
		currentStoryName = story.Name;

		CheckPoint checkPoint;
		if (!ownedStories.ContainsKey (story.Name)) {
			checkPoint = new CheckPoint ();
			ownedStories [story.Name] = checkPoint;
		} else {
			checkPoint = (CheckPoint)ownedStories [story.Name];
		}

		checkPoint.story = story;
		checkPoint.history = history;
		checkPoint.variables = variables;
		checkPoint.status = status;

		Save ();
	}

	public void SaveDeathCheckPoint(Story story, History history, Hashtable variables, StoryStatus status) {
		currentStoryName = story.Name;

		CheckPoint checkPoint = new CheckPoint();
		this.lastDeathCheckpoint = checkPoint;

		checkPoint.story = story;
		// Unlike SaveCheckPoint, this passes variables and history through Utility.DeepClone;
		// passageLinks is then set to a new list holding the original history's link objects.
		checkPoint.variables = Utility.DeepClone(variables);
		checkPoint.history = Utility.DeepClone(history);
		checkPoint.history.passageLinks = new List<PassageLink>(history.passageLinks);
		checkPoint.status = status;

		Save();
	}

	public void SaveStory(Story story) {
		// Duplicate names are ignored, so calling this for an owned story never resets its
		// progress.
		if (ownedStories.ContainsKey(story.Name)) {
			Debug.Log("We already own this story");
			return;
		}
		CheckPoint checkPoint = new CheckPoint();
		ownedStories[story.Name] = checkPoint;
		checkPoint.story = story;
		checkPoint.history = new History();
		checkPoint.variables = new Hashtable();
		checkPoint.status = StoryStatus.AVAILABLE;

		Save();
	}

	public void UpdateAllOwnedStories() {
		List<Story> stories = ResourceController.instance.GetStories();
		foreach (Story story in stories) {
			UpdateOwnedStoryObject(story);
		}
	}

	void UpdateOwnedStoryObject(Story story) {
		if (!ownedStories.ContainsKey(story.Name)) {
			Debug.Log("Can't update if we don't own this story");
			return;
		}

		CheckPoint checkpoint = (CheckPoint)ownedStories[story.Name];
		// Story's Equals decides whether to replace; Save runs only when a replacement happens.
		if (checkpoint.story.Equals(story)) {
			Debug.Log("Story already up to date!");
			return;
		}

		checkpoint.story = story;

		Save();
	}

	void DeleteSave() {
		File.Delete(Application.persistentDataPath + GetSavePath());
	}

	void DeleteSaveForDefaultUser() {
		File.Delete(Application.persistentDataPath + GetSavePathForDefaultUser());
	}

	void Save() {
		BinaryFormatter bf = new BinaryFormatter();
		// File.Create truncates an existing file, so each save is a full rewrite.
		FileStream file = File.Create(Application.persistentDataPath + GetSavePath());
		GameData data = new GameData();

		data.currentStory = currentStoryName;
		// The live table is serialized as it is, including every checkpoint's Story object.
		data.ownedStories = ownedStories;
		data.hasCompleted = hasCompleted;
		data.lastDeathCheckpoint = lastDeathCheckpoint;

		bf.Serialize(file, data);
		file.Close();
	}

	public bool IsStoryOwned(string storyName) {
		return ownedStories.ContainsKey(storyName);
	}
	public List<CheckPoint> GetAllCheckPoints() {
		List<CheckPoint> allCheckPoints = new List<CheckPoint>();
		// Order follows Hashtable enumeration, which is unspecified; callers sort when they need
		// an order.
		foreach (string storyName in ownedStories.Keys) {
			CheckPoint checkPoint = (CheckPoint)(ownedStories[storyName]);
			allCheckPoints.Add(checkPoint);
		}
		return allCheckPoints;
	}

	public CheckPoint GetCheckPoint(string storyName) {
		if (ownedStories.ContainsKey(storyName)) {
			return (CheckPoint)ownedStories[storyName];
		} else {
			return null;
		}
	}

	public CheckPoint GetDeathCheckpoint() {
		return lastDeathCheckpoint;
	}

	public void NullifyDeathCheckpoint() {
		lastDeathCheckpoint = null;
	}

	public CheckPoint GetFirstCheckPoint() {
		return GetCheckPoint(firstChapter);
	}

	public CheckPoint GetCurrentCheckPoint() {
		if (ownedStories.ContainsKey(currentStoryName)) {
			return (CheckPoint)ownedStories[currentStoryName];
		} else {
			return null;
		}
	}

	public List<CheckPoint> GetCheckPointHistory() {
		return GetCheckPointHistoryRecursively(firstChapter);
	}

	/// <summary>
	/// Walks the nextChapter links from storyName, appending each checkpoint until a name is null
	/// or unowned. Example: first → A, A → B, and B with nextChapter null gives [first, A, B]. A
	/// chapter whose nextChapter is its own name throws.
	/// </summary>
	List<CheckPoint> GetCheckPointHistoryRecursively(string storyName, List<CheckPoint> checkpoints = null) {
		if (checkpoints == null) {
			checkpoints = new List<CheckPoint>();
		}
		if (storyName == null) {
			return checkpoints;
		}
		CheckPoint checkPoint = GetCheckPoint(storyName);

		if (checkPoint == null) {
			return checkpoints;
		}

		if(storyName == checkPoint.history.nextChapter)
		{
			throw new System.Exception("Recursive failure! Next chapter is equal to current.");
		}

		checkpoints.Add(checkPoint);
		
		return GetCheckPointHistoryRecursively(checkPoint.history.nextChapter, checkpoints);
	}

	public CheckPoint GetNextCheckPoint(string storyName) {
		CheckPoint checkPoint = GetCheckPoint(storyName);
		// storyName must be owned; for an unknown name, checkPoint is null and this line throws.
		if (string.IsNullOrEmpty(checkPoint.history.nextChapter)) {
			return null;
		}
		return GetCheckPoint(checkPoint.history.nextChapter);
	}

	public CheckPoint GetPreviousCheckPoint(string storyName) {
		CheckPoint checkPoint = null;
		// If several checkpoints point to storyName, the last one enumerated wins; the result is
		// null when none does.
		foreach (string name in ownedStories.Keys) {
			CheckPoint _checkPoint = (CheckPoint)(ownedStories[name]);
			if (_checkPoint.history.nextChapter == storyName) {
				checkPoint = _checkPoint;
			}
		}
		return checkPoint;
	}

	public void ResetGame() {
		// Requires firstChapter to be owned; otherwise first is null.
		CheckPoint first = instance.GetFirstCheckPoint();
		StoryController.instance.ResetStory(first.story, false);

		View view = viewController.viewMenuStart;
		viewController.ChangeView(view);

		PrintSplashLog printSplashLog = view.gameObject.GetComponentInChildren<PrintSplashLog>();

		printSplashLog.Restart();
	}

	public void ResetToChapter(string name) {
		// Collects the named chapter and every chapter after it; each one except the named chapter
		// is reset to a blank AVAILABLE state, while the named one keeps its progress.
		List<CheckPoint> allCheckpoints = GetCheckPointHistoryRecursively(name);
		CheckPoint restartCheckpoint = GetCheckPoint(name);

		foreach (CheckPoint checkpoint in allCheckpoints) {
			if(checkpoint != restartCheckpoint)
			{
				checkpoint.history = new History();
				checkpoint.variables = new Hashtable();
				checkpoint.status = StoryStatus.AVAILABLE;
			}
		}

		lastDeathCheckpoint = null;

		Save();
	}

	private string GetSavePath() {
		return savedDataPath + "_" + savedVersion + savedSuffix;
	}

	private string GetSavePathForDefaultUser() {
		return savedDataPath + "_" + savedVersion + savedSuffix;
	}

	public void OpenSupportUrl() {
		Application.OpenURL("http://support.gamepublisher.example");
	}

	public void OpenFacebookUrl() {
		Application.OpenURL("http://www.facebook.com/ExampleGame/");
	}

	public void OpenTwitterUrl() {
		Application.OpenURL("http://twitter.com/ExampleGame");
	}

	public void OpenForumUrl() {
		Application.OpenURL("http://forum.gamepublisher.example/forum/index.php?forums/example-game.844/");
	}

	public void OpenGoogleUrl() {
		Application.OpenURL("http://www.storypublisher.example/");
	}

	public void SetQualityLevel(float qualityLevel) {
		// The cast truncates, so a slider value of 2.7 selects quality level 2, while the slider
		// and the stored preference keep the float.
		QualitySettings.SetQualityLevel((int)qualityLevel);
		qualitySlider.value = qualityLevel;
		PlayerPrefs.SetFloat("qualityLevel", qualityLevel);
		PlayerPrefs.Save();
	}

	public string GetInstallId() {
		// A new Guid is made on every call but stored only the first time; later calls return the
		// stored id.
		string installId = PlayerPrefs.GetString("installId", System.Guid.NewGuid().ToString());
		if(!PlayerPrefs.HasKey("installId")) {
			PlayerPrefs.SetString("installId", installId);
		}

		PlayerPrefs.Save();

		return installId;
	}

	public bool HasCompleted() {
		return this.hasCompleted;
	}

	public void CompletedGame() {
		this.hasCompleted = true;
		Save();
	}
}
