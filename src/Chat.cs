/*
 * Runs a chat-style story player. A passage's text is parsed into a timeline of bubble and action
 * entries, and the timeline plays one frame at a time; each finished entry advances currentFrame,
 * saves progress and starts the next entry. Bubbles from others appear after a typing indicator.
 * The player's own bubbles, pictures and link choices wait on input buttons, and a chosen link
 * leads to another passage, a victory view or a game-over view. Every rendered bubble and
 * timestamp is tracked per contact, so changing contact only toggles visibility, and a per-contact
 * cap limits how many are kept. BeginChat sets story, history and variables, and the other paths
 * depend on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OrbCreationExtensions;
using MyExtensions;

/// <summary>
/// Single scene-wide chat controller reached through instance. Its state is shared by coroutines
/// that hand control to each other: PlayTimeline, PlayAction, RecieveMessage, the input coroutines
/// and SendMessage. Each of them ends by calling PrepareNextFrame or GotoPassageLink.
/// </summary>
public class Chat : MonoBehaviour {
	//Singleton
	public static Chat instance;

	//Prefabs
	public GameObject scrollView;
	/// <summary>
	/// Parent of every bubble, timestamp divider and writing or erase indicator created here.
	/// </summary>
	public GameObject chatContent;
	public GameObject chatMessageYouPrefab;
	public GameObject chatMessageMorganPrefab;
	public GameObject chatWritePrefab;
	public GameObject chatErasePrefab;
	public GameObject chatTimestampPrefab;
	public GameObject chatSendPrefab;

	public GameObject contactPanel;
	//Header
	public TextMeshProUGUI time;
	public TextMeshProUGUI location;
	public Image dayNightIcon;
	public List<Sprite> dayNightIcons;
	
	/// <summary>
	/// Instantiated under inputArea, one per link, when the player picks between passage links.
	/// </summary>
	public GameObject inputChoiceButtonPrefab;
	public GameObject inputChoiceDividerPrefab;
	/// <summary>
	/// Placed between consecutive choice buttons, so n links get n-1 of these dividers.
	/// </summary>
	public GameObject inputChoiceOrDividerPrefab;
	public GameObject inputArea;
	public GameObject inputPanel;
	public InputTextReveal inputTextReveal;
	public CanvasGroup inputGroup;
	public GameObject sendImagePanel;
	public GameObject sendImagePictureArea;
	public GameObject fullImagePrefab;

	//Main panels
	public GameObject defaultPanel;
	/// <summary>
	/// Its preferredHeight is set back to 140 on a hard reset and again around the choice reveal.
	/// </summary>
	public LayoutElement animationBlock;
	public GameObject inactiveBlock;
	public VoiceHelper voiceHelper;
	public GameObject shatter;
	public ParticleSystem rain;
	public ParticleSystem blood;
	public Intro intro;
	public FadeToBlack fadeToBlack;
	public GameObject fakeDeath;
	public Button sendButton;
	public Button victoryButton;
	public Button sendImageButton;
	public Button tapToTypeButton;
	public Button takePictureButton;
	public Button makeChoiceButton;
	public Button theEndButton;
	public GameObject loadOldMessagesButton;

	/// <summary>
	/// Shown only while the log view is the active contact.
	/// </summary>
	public GameObject logActiveBlip;

	//State
	private int currentMaxBubbles;
	/// <summary>
	/// When true, every timed wait in the playback coroutines becomes zero seconds.
	/// </summary>
	public bool isInstantSpeed = false;
	/// <summary>
	/// Index into timeline of the entry being played. SaveProgress copies it into history so a
	/// reload resumes at the same entry.
	/// </summary>
	private int currentFrame = 0;
	private PassageLinksResult passageLinkResult;
	/// <summary>
	/// The player's bubble that is waiting to be sent. PlayBubble sets it and Answer clears it.
	/// NextContact, IsNextContact and the input coroutines read it to decide where input goes.
	/// </summary>
	private Bubble sendBubble;
	private Story story;
	private History history;
	private Hashtable variables;
	private PassageTextResult passageTextResult;
	private float currentFontSize;
	
	//Story state
	private bool hasDoneWriteAction = false;
	/// <summary>
	/// Records whether the last input shown was a link choice. WaitForTyping then skips the
	/// tap-to-type step and opens the input directly.
	/// </summary>
	private bool lastWasLink = false;
	/// <summary>
	/// The writing or erase indicator now on screen, and the conversation it belongs to.
	/// FilterAction uses both to show or hide it when the contact changes.
	/// </summary>
	private GameObject currentAction;
	private string actionContact;

	//Input state;
	private List<GameObject> choiceButtons;
	private List<GameObject> choiceDividers;
	private PassageLink selectedChoice;
	/// <summary>
	/// Kept as the opposite of input-group visibility by ToggleInputGroup.
	/// </summary>
	private bool expanded = true;
	/// <summary>
	/// Conversation shown before the current one, so ToggleLog can return to it.
	/// </summary>
	private string previousContact = string.Empty;
	public string activeContact = string.Empty;
	public string lastCommunicatedContact = string.Empty;

	//migration of chat
	public int chatDividerTimeSpace = 10;
	public int maxBubbles = 50;
	/// <summary>
	/// Entries of the current passage in play order, rebuilt by ParsePassage.
	/// </summary>
	private List<Entry> timeline = new List<Entry>();
	/// <summary>
	/// Every bubble and timestamp object now alive, in creation order. OnScrollChanged culls over
	/// this list and RenderHistory destroys it.
	/// </summary>
	private List<GameObject> children = new List<GameObject>();
	/// <summary>
	/// The same objects grouped by conversation. Filtering and the bubble cap work on these lists.
	/// </summary>
	private Dictionary<string, List<GameObject>> childrenPerContact = new Dictionary<string, List<GameObject>>();
	/// <summary>
	/// True for a conversation whose older messages were left out. The "log" key is set whenever
	/// any conversation is trimmed.
	/// </summary>
	private Dictionary<string, bool> isContactAboveMaxBubbles = new Dictionary<string, bool>();
	private Clock clock = new Clock();
	/// <summary>
	/// Text of untagged lines waiting for the next bubble tag. Text left over after the last bubble
	/// is shown as pre-text before link choices.
	/// </summary>
	private string bubbleText = string.Empty;
	/// <summary>
	/// Last day, hour and minute seen per contact. UpdateTime compares against these to decide
	/// whether a divider is due.
	/// </summary>
	private Dictionary<string, int> previousDays = new Dictionary<string, int>();
	private Dictionary<string, int> previousHours = new Dictionary<string, int>();
	private Dictionary<string, int> previousMinutes = new Dictionary<string, int>();

    #region UNITY
    /// <summary>
    /// Keeps the first instance across scene loads. Any later instance removes this component from
    /// itself.
    /// </summary>
    void Awake() {
        if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this){
			Destroy(this);
		}
	}

	void Start() {
	}
    #endregion

    #region CHAT
    /// <summary>
    /// Starts or resumes a chapter. A forced reset clears frame, input state, effects, timeline,
    /// contacts, sounds and the camera roll, then saves. Otherwise frame, active contact and
    /// looping sounds are restored from history. Past bubbles are rebuilt before the passage
    /// resumes at currentFrame, and ChangeContact runs last so filtering matches the restored
    /// contact. On a reset activeContact stays empty, so the first contact met becomes active.
    /// </summary>
    public void BeginChat(Story story, Hashtable variables, History history, int index, bool forceReset = false) {
		this.history = history;
		this.story = story;
		this.variables = variables;
		this.activeContact = string.Empty;
		this.currentFontSize = FontController.instance.fontSize;

		if (forceReset) {
			Debug.Log("Hard reset");
			StopAllCoroutines();
			currentFrame = 0;
			sendBubble = null;
			expanded = true;
			bubbleText = string.Empty;
			lastWasLink = false;
			hasDoneWriteAction = false;
			animationBlock.preferredHeight = 140;

			//Kill any inputs
			inputArea.SetActive(false);
			sendButton.gameObject.SetActive(false);
			victoryButton.gameObject.SetActive(false);
			tapToTypeButton.gameObject.SetActive(false);
			takePictureButton.gameObject.SetActive(false);
			makeChoiceButton.gameObject.SetActive(false);
			defaultPanel.SetActive(true);
			sendImagePanel.SetActive(false);


			blood.gameObject.SetActive(false);
			shatter.gameObject.SetActive(false);
			rain.gameObject.SetActive(false);

			timeline.Clear();
			// Seeds the header clock and that contact's last-seen time. animate is false and
			// render keeps its default.
			UpdateTime("7:22pm", "izzy", false);
			Contacts.instance.RemoveAllContacts();

			SoundController.instance.StopAll();
			CameraRollController.instance.Clear();
			// Persists the cleared state with frame 0, so a reload does not bring back the old
			// progress.
			SaveProgress();
		} else {
			currentFrame = history.currentFrame;
			activeContact = history.activeContact;
			SoundController.instance.Play(history.lastPlayedMusic);
			SoundController.instance.Play(history.lastPlayedSoundEffect);
		}

		var bc = BackgroundController.instance;
		if (bc != null) {
			bc.ChangeBackground(story.data.steamImage);
		}

		currentMaxBubbles = maxBubbles;
		RenderHistory();
		// Passing the restored frame resumes mid-passage instead of replaying earlier entries.
		ParsePassage(index, currentFrame);
		HandlePersistantEffects();
		ChangeContact(activeContact);

		if (variables.GetBool("gamecomplete")) {
			theEndButton.gameObject.SetActive(true);
		} else {
			theEndButton.gameObject.SetActive(false);
		}
    }
	
	/// <summary>
	/// Substitutes variables into the passage text, pulls out its links, splits the rest into lines
	/// and builds the timeline, then starts playback at the given frame. bubbleText is emptied
	/// first so stray text from the previous passage cannot become part of the first bubble.
	/// </summary>
	private void ParsePassage(int index, int currentFrame = 0) {
		this.currentFrame = currentFrame;
		bubbleText = string.Empty;
		passageTextResult = FormatParser.ParsePassageText(story.Passages[index].Text, 0, variables);
		passageLinkResult = FormatParser.ParsePassageLinks(passageTextResult.text);
		var stringArray = FormatParser.SplitPassageText(passageLinkResult.text);
		timeline = CreateTimeline(stringArray, passageLinkResult);
		PlayTimeline();
		SoundController.instance.Play(story.data.music, true, 1f);
	}

	#region Timeline
    /// <summary>
    /// Builds entries in line order. Because bubbleText carries across calls, each bubble takes the
    /// untagged lines just before it. For example, the lines "Hi", "there" and a [bubble line give
    /// one bubble with message "Hithere", joined with no separator.
    /// </summary>
    private List<Entry> CreateTimeline(List<string> stringArray, PassageLinksResult linkResult) {
		var timeline = new List<Entry>();
		foreach (var text in stringArray) {
			var entry = CreateTimelineEntry(text);
			if (entry != null) {
				timeline.Add(entry);
			}
		}
		return timeline;
	}

	private Entry CreateTimelineEntry(string text) {
		Entry entry = null;
		// Null, empty and whitespace-only lines give no entry and are dropped from the timeline.
		if (string.IsNullOrEmpty(text) || text.Trim().Length == 0) {
			return entry;
		}
		// Regex.Match returns the leftmost tag, so a line's type comes from whichever tag appears
		// first in it. Lines with no tag, and img or &#39 lines, make no entry. Their text
		// collects in bubbleText until the next [bubble claims it.
		var pat = @"\[sound|\[effect|\[erase|\[write|\[pause|\[bubble|\[rain|\[blood|\[shatter|\[fadetoblack|\[fakedeath|\[intro|\[img|&#39|\[identify|\[notification|\[isp|\[time|\[checkpoint";
		var match = Regex.Match(text, pat);
		string result = match.Value;
		switch (result) {
			case "[bubble":
				entry = CreateBubble(text);
				break;
			case "[pause":
				entry = new ActionEntry(ActionType.PAUSE, text);
				break;
			case "[time":
				entry = new TimeAction(ActionType.TIME, text);
				break;
			case "[write":
				entry = new ActionEntry(ActionType.WRITE, text);
				break;
			case "[erase":
				entry = new ActionEntry(ActionType.ERASE, text);
				break;
			case "[rain":
				entry = new EffectAction(ActionType.RAIN, text);
				break;
			case "[blood":
				entry = new EffectAction(ActionType.BLOOD, text);
				break;
			case "[shatter":
				entry = new EffectAction(ActionType.SHATTER, text);
				break;
			case "[fadetoblack":
				entry = new FadeToBlackAction(ActionType.FADE_TO_BLACK, text);
				break;
			case "[fakedeath":
				entry = new EffectAction(ActionType.FAKE_DEATH, text);
				break;
			case "[intro":
                entry = new ActionEntry(ActionType.INTRO, text);
				break;
			case "[sound":
                entry = new SoundAction(ActionType.SOUND, text);
				break;
			case "[identify":
                entry = new IndentifyAction(ActionType.IDENTIFY, text);
				break;
			case "[isp":
				entry = new ISPAction(ActionType.ISP, text);
				break;
			case "[checkpoint":
				entry = new Checkpoint(ActionType.CHECKPOINT, text);
				break;
			case "[notification":
				entry = new GeneralNotification(ActionType.GENERAL_NOTIFICATION, text);
				break;
			case "[img":
				// Rewrites the tag to [image, the form that WaitForTyping and
				// WaitForYouToSendPicture search the message for.
				text = text.Replace("img", "image");
				bubbleText += text;
				break;
			case "&#39":
				text = text.Replace("&#39;", "'");
				bubbleText += text;
				break;
			default:
				Debug.Log(text);
				bubbleText += text;
				break;
		}
		return entry;
	}
	
    /// <summary>
    /// Gives the tag line to the Bubble constructor, attaches the text collected so far as its
    /// message, and empties the buffer for the next bubble.
    /// </summary>
    private Entry CreateBubble(string tag) {
		Bubble bubble = new Bubble(tag);
		bubble.message = bubbleText;
		bubbleText = string.Empty;
		return bubble;
	}
	#endregion

    #region Play
	/// <summary>
	/// One step of the playback loop. When the frame is past the end, link input is shown. For
	/// example, with 3 entries and currentFrame 3, 3 &gt; 2 ends the timeline. When the chat view
	/// is hidden, playback polls until it returns. Otherwise the entry is dispatched, and the
	/// handlers call PrepareNextFrame to continue.
	/// </summary>
	private void PlayTimeline() {
		if (currentFrame > timeline.Count - 1) {
			//End of timeline, wait for a link
			Debug.Log("End of timeline");
			WaitForTyping(true);
			return;
		}
		
		if (!ViewController.instance.IsInView(ViewController.instance.viewChat)) {
			StartCoroutine(PauseTimeline());
			return;
		}
		var entry = timeline[currentFrame];
		// Registers a contact seen for the first time and shows its notification before the entry
		// plays.
		CheckForNewContact(entry, true);
		if (entry is Bubble) {
			PlayBubble((Bubble)entry);
		} else if(entry is ActionEntry) {
			StartCoroutine(PlayAction((ActionEntry)entry));
		} 
	}

	/// <summary>
	/// Checks every 0.2 seconds and resumes the same frame once the chat view is visible.
	/// </summary>
	IEnumerator PauseTimeline() {
		while(!ViewController.instance.IsInView(ViewController.instance.viewChat)) {
			yield return new WaitForSeconds(0.2f);
		}
		PlayTimeline();
	}

	/// <summary>
	/// Increments before saving, so a reload resumes at the entry after the one just finished
	/// rather than repeating it.
	/// </summary>
	private void PrepareNextFrame() {
		++currentFrame;
		SaveProgress();
		PlayTimeline();
	}

	/// <summary>
	/// A player bubble stops the loop until Answer sends it. Any other sender is played as an
	/// incoming message.
	/// </summary>
	private void PlayBubble(Bubble bubble) {
		if (bubble.sender == "you") {
			//Your Bubble
			sendBubble = bubble;
			WaitForTyping(false);
		} else {
			//Their Bubble
			StartCoroutine(RecieveMessage(bubble));
		}
	}

	/// <summary>
	/// Performs one action, waits its duration (zero at instant speed), removes any indicator it
	/// created, then advances. The default branch handles WRITE and any type not listed: it shows a
	/// writing indicator and sets hasDoneWriteAction so the following received bubble does not show
	/// a second one.
	/// </summary>
	private IEnumerator PlayAction(ActionEntry action) {
		GameObject go = null;
		var variables = StoryController.instance.GetCurrentVariables();
		switch (action.type) {
			case ActionType.ERASE:
				go = Instantiate(chatErasePrefab);
				AddNameToAction(go, action.sender);
				break;
			case ActionType.PAUSE:
				//Do nothing, just wait
				break;
			case ActionType.TIME:
				var timeAction = (TimeAction)action;
				UpdateTime(timeAction.time, timeAction.contact);
				break;
			case ActionType.BLOOD:
				var effect = (EffectAction)action;
				blood.gameObject.SetActive(effect.activate);
				break;
			case ActionType.RAIN:
				effect = (EffectAction)action;
				// Rain and fake death are stored in the variables so HandlePersistantEffects can
				// restore them on load. Blood and shatter are not stored.
				variables["effect_rain"] = effect.activate;
				rain.gameObject.SetActive(effect.activate);
				break;
			case ActionType.SHATTER:
				effect = (EffectAction)action;
				shatter.gameObject.SetActive(effect.activate);
				break;
			case ActionType.FAKE_DEATH:
				effect = (EffectAction)action;
				variables["effect_fakedeath"] = effect.activate;
				fakeDeath.gameObject.SetActive(effect.activate);
				SaveProgress();
				break;
			case ActionType.SOUND:
				var soundAction = (SoundAction)action;
				SoundController.instance.Play(soundAction.soundEffect);
				MemorizeSound(soundAction.soundEffect);
				break;
			case ActionType.IDENTIFY:
				var identify = (IndentifyAction)action;
				
				// Reads the old flag before setting it, so the new-contact notification appears
				// only on the first identification.
				var metaNode = variables.GetHashtable("$contact_" + identify.contact);
				var previouslyIdentified = metaNode.GetBool("identified");
				metaNode["identified"] = true;

				if (identify.contact == activeContact) {
					Header.instance.UpdateHeader(identify.contact);
				}
				Contacts.instance.UpdateContact(identify.contact);
				if (!previouslyIdentified) {
					ChatNotification.instance.ShowNewContact(identify.contact);
				}
				break;
			case ActionType.ISP:
				var isp = (ISPAction)action;
				location.text = isp.isp;
				variables["$isp"] = isp.isp;
				ChatNotification.instance.ShowGeneralNotification("icon_isp", "New network carrier: " + isp.isp);
				break;
			case ActionType.GENERAL_NOTIFICATION:
				var notify = (GeneralNotification)action;
				ChatNotification.instance.ShowGeneralNotification(notify.image, notify.text);
				break;
			case ActionType.CHECKPOINT:
				SaveDeathCheckpoint();
				break;
			case ActionType.INTRO:
				intro.Animate();
				break;
			case ActionType.FADE_TO_BLACK:
				var ftb = (FadeToBlackAction)action;
				fadeToBlack.Animate(ftb);
				break;
			default:
				hasDoneWriteAction = true;
				go = Instantiate(chatWritePrefab);
				AddNameToAction(go, action.sender);
				Contacts.instance.AddContact(action.sender);
				// The typing animation goes to the conversation the indicator belongs to: the
				// sender when the message is for the player, otherwise the recipient, such as a
				// group.
				Contacts.instance.AnimateWriting(action.to == "you" ? action.sender : action.to, action.duration);
				break;
		}
		// Returns at once for actions that created no indicator.
		ActivateAction(go, action);
		yield return new WaitForSeconds(!isInstantSpeed ? action.duration : 0f);

		if (go != null) {
			currentAction = null;
			Destroy(go);
		}
		PrepareNextFrame();
	}

	/// <summary>
	/// Re-applies state kept in the variables after a load: the carrier label, shown as "---" when
	/// unset, plus fake death and rain.
	/// </summary>
	public void HandlePersistantEffects() {
		var variables = StoryController.instance.GetCurrentVariables();
		if (variables == null) return;
		location.text = variables.GetString("$isp", "---");
		fakeDeath.SetActive(variables.GetBool("effect_fakedeath"));
		rain.gameObject.SetActive(variables.GetBool("effect_rain"));
	}

	/// <summary>
	/// The label reads "Unknown" until the contact's identified flag is set. Its colour comes from
	/// the stored bubble_name_color number.
	/// </summary>
	private void AddNameToAction(GameObject go, string sender) {
		var variables = StoryController.instance.GetCurrentVariables();
		var metaNode = variables.GetHashtable("$contact_" + sender);
		var identified = metaNode.GetBool("identified");
		go.GetComponentInChildren<TextMeshProUGUI>().text = identified == false ? "Unknown" : metaNode.GetString("name");
		var color = metaNode.GetUInt("bubble_name_color").UIntToColor();
		go.GetComponentInChildren<TextMeshProUGUI>().color = color;
	}

	/// <summary>
	/// Adds an indicator to the chat and shows it only when it belongs to the open conversation.
	/// For example, sender a to group1 belongs to group1, and sender a to you belongs to a. The
	/// indicator is remembered so FilterAction can toggle it later.
	/// </summary>
	private void ActivateAction(GameObject go, Entry action) {
		if (go == null)
			return;
		currentAction = go;
		go.transform.SetParent(chatContent.transform, false);
		go.SetActive(false);
		actionContact = (!string.IsNullOrEmpty(action.to) && action.to != "you") ? action.to : action.sender;
		if (actionContact == activeContact) {
			go.SetActive(true);
		}
	}

	/// <summary>
	/// Reparenting makes the indicator the last child of chatContent, so it sits below bubbles
	/// added while it was showing.
	/// </summary>
	private void FilterAction() {
		if(currentAction != null) {
			currentAction.SetActive(activeContact == actionContact);
			currentAction.transform.parent = null;
			currentAction.transform.SetParent(chatContent.transform, true);
		}
	}

	/// <summary>
	/// For player bubbles the conversation is the recipient, so the cast assumes only bubbles have
	/// "you" as sender. A new contact is registered, with a notification only when firstContact is
	/// true; history replay passes false. The first contact becomes active when none is.
	/// </summary>
	public void CheckForNewContact(Entry entry, bool firstContact = true) {
		
		var contactName = entry.sender;
		if (contactName == "you") {
			contactName = ((Bubble)entry).to;
		}
		if (string.IsNullOrEmpty(contactName))
			return;
		
		if (!Contacts.instance.HasContact(contactName)) {	
			if (firstContact) {
				ChatNotification.instance.ShowNewContact(contactName);
			}
			Contacts.instance.AddContact(contactName);
			if (string.IsNullOrEmpty(activeContact)) {
				activeContact = contactName;
				ChangeContact(activeContact);
			}
		}
	}
    #endregion

    #region Bubbles
	/// <summary>
	/// Without a preceding write action, a typing indicator runs for Mathf.Pow(length, 0.3) - 1
	/// seconds. A 10-character message gives about 1 second, and 100 characters about 2.98 seconds.
	/// The bubble is added to history and saved before it is rendered, so a reload keeps it.
	/// UpdateTime runs first so any divider sits above the bubble.
	/// </summary>
	public IEnumerator RecieveMessage(Bubble bubble) {
		lastWasLink = false;
		GameObject go;
		if (!hasDoneWriteAction) {
			go = Instantiate(chatWritePrefab);
			go.transform.SetParent(chatContent.transform, false);
			AddNameToAction(go, bubble.sender);
			ActivateAction(go, bubble);

			var duration = !isInstantSpeed ? Mathf.Pow(bubble.message.Length, 0.3f) - 1 : 0;
			Contacts.instance.AnimateWriting(bubble.Contact(), duration);
			yield return new WaitForSeconds(duration);
			currentAction = null;
			Destroy(go);
		}
		hasDoneWriteAction = false;
		SoundController.instance.Play("Effects/message_recieved_01", false, 1f);
		history.bubbles.Add(bubble);
		SaveProgress();
		UpdateTime(bubble.time, bubble.sender != "you" ? bubble.sender : bubble.to, true);
		RenderBubble(bubble, true);
		yield return new WaitForSeconds(!isInstantSpeed ? 0.4f : 0f);
		PrepareNextFrame();
	}

	/// <summary>
	/// Creates the bubble whether or not it is visible, so changing contact only toggles it. A
	/// hidden bubble raises a contact notification when notify is set. It then fills the name and
	/// time, tracks the bubble per conversation and enforces the cap. Timestamps share the
	/// per-contact lists, so they count toward the cap.
	/// </summary>
	private GameObject RenderBubble(Bubble bubble, bool notify = false, bool animate = true) {
		GameObject go;
		var contact = bubble.Contact();
		if (bubble.sender == "you") {
			lastCommunicatedContact = bubble.to;
			go = Instantiate(chatMessageYouPrefab);
		} else if(bubble.to.Contains("group")) {
			lastCommunicatedContact = bubble.to;
			go = Instantiate(chatMessageMorganPrefab);
		} else {
			lastCommunicatedContact = bubble.sender;
			go = Instantiate(chatMessageMorganPrefab);
		}
		// When the bubble is hidden, lastCommunicatedContact ends up as the sender, even for the
		// player's own bubbles.
		if(ShouldRenderBubble(bubble)) {
			go.SetActive(true);
		} else {
			if (notify) {
				Contacts.instance.Notify(bubble.Contact(), false);
			}
			lastCommunicatedContact = bubble.sender;
			go.SetActive(false);
		}
		if (!animate) {
			go.GetComponent<ScaleScript>().enabled = false;
		}

		go.transform.SetParent(chatContent.transform, false);

		// Re-runs visibility culling now that the content has a new child.
		OnScrollChanged();
		var chatMessageHelper = go.GetComponent<ChatMessageHelper>();

		chatMessageHelper.ParseMessage(bubble.message);
		chatMessageHelper.time.text = bubble.time;
		chatMessageHelper.name.text = string.Empty;
		if (bubble.sender == "you") {
			chatMessageHelper.name.text = "you";
		} else {
			Hashtable variables = StoryController.instance.GetCurrentVariables();
			var metaNode = variables.GetHashtable("$contact_" + bubble.sender);
			if (metaNode != null) {
				var identified = metaNode.GetBool("identified");
				chatMessageHelper.name.text = identified == false ? "Unknown" : metaNode.GetString("name");
				chatMessageHelper.name.color = metaNode.GetUInt("bubble_name_color").UIntToColor();
			}
		}
		children.Add(go);
		if (!childrenPerContact.ContainsKey(contact)) {
			childrenPerContact[contact] = new List<GameObject>();
		}
		childrenPerContact[contact].Add(go);
		var numberOfBubblesThisContact = childrenPerContact[contact].Count;
		// Removes the oldest objects of this conversation until it holds the cap. With a cap of
		// 50, the 51st object makes the loop run once and removes the first.
		if (numberOfBubblesThisContact > currentMaxBubbles) {
			isContactAboveMaxBubbles[contact] = true;
			isContactAboveMaxBubbles["log"] = true;
			for (var i = numberOfBubblesThisContact; i > currentMaxBubbles; i--) {
				var deleteThis = childrenPerContact[contact][0];
				Destroy(deleteThis);
				childrenPerContact[contact].Remove(deleteThis);
				children.Remove(deleteThis);
			}
			UpdateLoadMoreButton();
		} else {
			isContactAboveMaxBubbles[contact] = false;
		}
		return go;
	}

	/// <summary>
	/// Visible when the open conversation is the direct sender of a non-group message, the
	/// recipient of a player message, or the group itself, and always in the log. A group message
	/// is not shown in its sender's own thread.
	/// </summary>
	public bool ShouldRenderBubble(Bubble bubble) {
		return bubble.sender == activeContact && !bubble.to.Contains("group") ||
					bubble.sender == "you" && bubble.to == activeContact ||
					bubble.to.Contains("group") && bubble.to == activeContact ||
					activeContact == "log";
	}

	/// <summary>
	/// Parses the timestamp into the clock and compares it with this contact's last recorded time.
	/// The first call for a contact only records. When the gap exceeds chatDividerTimeSpace and
	/// render is true, a divider is added, with the day name in front if the day advanced. For
	/// example, 19:20 then 19:35 is 15 &gt; 10 and gives a divider, while 19:30 gives none. Header
	/// time, recorded time and icon always update. Returns whether a divider was made.
	/// </summary>
	private bool UpdateTime(string timestamp, string contact, bool animate = true, bool render = true) {
		var producedNewTimestamp = false;
		clock.UpdateTime(timestamp);
		var day = clock.day;
		var hour = clock.hour;
		var minute = clock.minute;
		if (previousHours.ContainsKey(contact)) {
			var previousDay = previousDays[contact];
			var previousHour = previousHours[contact];
			var previousMinute = previousMinutes[contact];
			var minutes = clock.GetMinutes();
			var previousTotalMinutes = clock.ConvertToMinutes(previousDay, previousHour, previousMinute);
			var difference = minutes - previousTotalMinutes;
			if (difference > chatDividerTimeSpace)  {
				if (render) {
					var go = Instantiate(chatTimestampPrefab);
					go.transform.SetParent(chatContent.transform, false);
					children.Add(go);
					if (!childrenPerContact.ContainsKey(contact)) {
						childrenPerContact[contact] = new List<GameObject>();
					}
					childrenPerContact[contact].Add(go);
					go.SetActive(contact == activeContact);
					var time = go.GetComponentInChildren<TextMeshProUGUI>();
					if(day > previousDay) {
						time.text = clock.GetDay() + " - " + timestamp;
					} else {
						time.text = timestamp;
					}
					time.gameObject.GetComponent<AnimatePreferedValues>().enabled = animate;
					var metaNode = variables.GetHashtable("$contact_" + contact);
					if (metaNode != null) {
						var color = metaNode.GetUInt("header_name_color").UIntToColor();
						time.color = color;
						var imageComponents = go.GetComponentsInChildren<Image>();
						foreach (var image in imageComponents) {
							image.color = color;
						}
					}
					producedNewTimestamp = true;
				}
			}
		}
		
		// Outside the divider block this is the header time field, not the divider's local text.
		time.text = timestamp;
		//day and night icons
		previousMinutes[contact] = minute;
		previousHours[contact] = hour;
		previousDays[contact] = day;
		// Icon index by hour: 0-4 gives 2, 5-6 gives 1, 7-17 gives 0, 18-19 gives 1, and 20-23
		// gives 2. Any hour above 23 throws.
		var icon = dayNightIcons[0];
		if (hour < 5) {
			icon = dayNightIcons[2];
		} else if (hour < 7) {
			icon = dayNightIcons[1];
		} else if (hour <= 12) {
			icon = dayNightIcons[0];
		} else if (hour <= 17) {
			icon = dayNightIcons[0];
		} else if (hour <= 19) {
			icon = dayNightIcons[1];
		} else if (hour <= 23) {
			icon = dayNightIcons[2];
		} else {
			throw new Exception("Time is not accurate! Can't create day night icon.");
		}
		dayNightIcon.sprite = icon;
		return producedNewTimestamp;
	}

	/// <summary>
	/// Recolours every divider found by its object name with the active contact's header colour.
	/// UpdateTime colours a new divider by its own contact instead.
	/// </summary>
	private void UpdateColorOnTimestamps() {
		foreach (var c in children) {
			if (!c.name.Contains("ChatTimeStamp"))
				continue;
			var metaNode = variables.GetHashtable("$contact_" + activeContact);
			var time = c.GetComponentInChildren<TextMeshProUGUI>();
			if (metaNode != null) {
				var color = metaNode.GetUInt("header_name_color").UIntToColor();
				time.color = color;
				var imageComponents = c.GetComponentsInChildren<Image>();
				foreach (var image in imageComponents) {
					image.color = color;
				}
			}
		}
	}
	#endregion
	

	#region Input
	/// <summary>
	/// Removes old choice objects, then picks the input for what comes next. A single victory link
	/// gets a button labelled "The End" or "Continue". An image bubble gets the picture flow, and a
	/// single autolink passes straight through. Otherwise the tap-to-type button appears, unless
	/// the previous input was a link choice, in which case the input opens directly. The victory
	/// branch returns before FilterInputGroup.
	/// </summary>
	public void WaitForTyping(bool isLink) {
		foreach(var c in inputArea.GetComponentsInChildren<Transform>()) {
			if(c.gameObject != inputArea.gameObject) {
				Destroy(c.gameObject);
			}
		}
		inputArea.SetActive(false);

		if (isLink && IsVictoryLink()) {
			defaultPanel.SetActive(false);
			victoryButton.gameObject.SetActive(true);

			if (passageLinkResult.links[0].Name.ToLower().Contains("gamecomplete")) {
				victoryButton.GetComponentInChildren<TextMeshProUGUI>().text = "The End";
			} else {
				victoryButton.GetComponentInChildren<TextMeshProUGUI>().text = "Continue";
			}

			victoryButton.onClick.RemoveAllListeners();
			victoryButton.onClick.AddListener(() => {
				GotoPassageLink(passageLinkResult.links[0]);
			});
			return;
		} else {
			
			if (sendBubble != null && Regex.IsMatch(sendBubble.message, @"\[image")) {
				//its a image tag, then it should not be a tap to type
				Contacts.instance.Notify(NextContact(), true);
				WaitForTakePicture();
				return;
			} else {
				// The write icon is the default; a voice bubble swaps it for the speech icon.
				tapToTypeButton.transform.Find("ButtonImage/Write").gameObject.SetActive(true);
				tapToTypeButton.transform.Find("ButtonImage/Speech").gameObject.SetActive(false);
				//dont do it again after confirm or deny inside make choice
				hasDoneWriteAction = false;
				if (isLink && IsAutoLink()) {
					StartCoroutine(WaitForYouToSendText(isLink));
				} else if (!lastWasLink) {
					Contacts.instance.Notify(NextContact(), true);
					defaultPanel.SetActive(false);
					tapToTypeButton.interactable = true;
					tapToTypeButton.gameObject.SetActive(true);
					if (sendBubble != null && sendBubble.voice) {
						tapToTypeButton.transform.Find("ButtonImage/Write").gameObject.SetActive(false);
						tapToTypeButton.transform.Find("ButtonImage/Speech").gameObject.SetActive(true);
					}
				tapToTypeButton.onClick.RemoveAllListeners();
				tapToTypeButton.onClick.AddListener(() => {
					SoundController.instance.Play("Effects/button_click", false, 1f);
					StartCoroutine(WaitForYouToSendText(isLink));
				});
				} else {
					Contacts.instance.Notify(NextContact(), true);
					StartCoroutine(WaitForYouToSendText(isLink));
				}
			}
		}
		FilterInputGroup();
	}
	
	/// <summary>
	/// Shows the take-picture button, whose click plays a sound and starts WaitForYouToSendPicture.
	/// </summary>
	public void WaitForTakePicture() {

		//dont do it again after confirm or deny inside make choice
		hasDoneWriteAction = false;
		Contacts.instance.Notify(NextContact(), true);
		defaultPanel.SetActive(false);
		takePictureButton.interactable = true;
		takePictureButton.gameObject.SetActive(true);
		takePictureButton.onClick.RemoveAllListeners();
		takePictureButton.onClick.AddListener(() => {
			SoundController.instance.Play("Effects/button_click", false, 1f);
			StartCoroutine(WaitForYouToSendPicture());
		});
		FilterInputGroup();
	}

	/// <summary>
	/// Link mode shows the make-choice button disabled, reveals leftover bubbleText as pre-text,
	/// then lays out every choice button before animating them in one by one. Text mode reveals the
	/// player's message, recording around it for voice bubbles, and then enables send, which calls
	/// Answer. lastWasLink records which mode ran.
	/// </summary>
	public IEnumerator WaitForYouToSendText(bool isLink) {

		tapToTypeButton.interactable = false;
		tapToTypeButton.gameObject.SetActive(false);
		if (isLink) {
			if (IsAutoLink()) {
				GotoPassageLink(passageLinkResult.links[0]);
				yield break;
			}

			Contacts.instance.Notify(NextContact(), true);
			inputArea.SetActive(true);
			sendButton.gameObject.SetActive(false);
			animationBlock.preferredHeight = 140;
			makeChoiceButton.interactable = false;
			makeChoiceButton.gameObject.SetActive(true);
			bool hasPreText = !string.IsNullOrEmpty(bubbleText.Trim());
			if (hasPreText) {
				yield return StartCoroutine(inputTextReveal.StartReveal(bubbleText, false, false, hasPreText));
			}
			animationBlock.preferredHeight = 140;

			choiceDividers = new List<GameObject>();

			// The first pass creates all buttons and dividers empty so the layout exists. The
			// second pass animates each one and fills in its text.
			var i = 0;
			var buttons = new List<GameObject>();
			foreach (var link in passageLinkResult.links) {
				if (i > 0) {
					var go = Instantiate(inputChoiceOrDividerPrefab);
					go.transform.SetParent(inputArea.transform, false);
					choiceDividers.Add(go);
				}

				var button = Instantiate(inputChoiceButtonPrefab);
				button.transform.SetParent(inputArea.transform, false);
				buttons.Add(button);
				button.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
				++i;
			}
			i = 0;
			choiceButtons = buttons;
			foreach (var link in passageLinkResult.links) {
				var button = buttons[i];
                yield return StartCoroutine(button.GetComponent<AnimatePreferedValues>().Animate());
				// SelectChoice receives i by value when it is called, so each closure keeps its
				// own button index even though i keeps changing.
				button.GetComponentInChildren<Button>().onClick.AddListener(SelectChoice(link, i));
				// With pre-text, each choice starts with "..." so it reads as a continuation.
				button.GetComponentInChildren<TextMeshProUGUI>().text = !hasPreText ? link.Text : "..." + link.Text;
				button.GetComponent<BlinkScript>().isAnimating = true;
				++i;
			}
		} else {
			Contacts.instance.Notify(NextContact(), true);
			inputArea.SetActive(true);
			sendButton.interactable = false;
			sendButton.gameObject.SetActive(true);
			if (sendBubble.voice) {
				voiceHelper.StartRecording();
			}
			Debug.Log("chat start reveal");
			yield return inputTextReveal.StartReveal(sendBubble.message, false, true, false);
			Debug.Log("chat finished reveal");
			if (sendBubble.voice) {
				voiceHelper.DecreaseVolume();
			}

			sendButton.interactable = true;
			sendButton.onClick.RemoveAllListeners();
			sendButton.onClick.AddListener(() => {
				SoundController.instance.Play("Effects/button_click", false, 1f);
				if (sendBubble.voice) {
					voiceHelper.StopRecording();
				}
				Answer();
			});
		}
		lastWasLink = isLink;
		FilterInputGroup();
	}
	
	/// <summary>
	/// After a short delay, loads the sprite named by the [image tag from the camera_roll group
	/// into a new full-size image. It replaces whatever the picture area held and shows the
	/// send-image panel, whose button calls Answer.
	/// </summary>
	public IEnumerator WaitForYouToSendPicture() {

		takePictureButton.interactable = false;
		takePictureButton.gameObject.SetActive(false);
    
		Contacts.instance.Notify(NextContact(), true);
		yield return new WaitForSeconds(!isInstantSpeed ? 0.05f : 0f);
	
		GameObject fullImagePrefabInstance = Instantiate(fullImagePrefab);
		Image image = fullImagePrefabInstance.GetComponentInChildren<Image>();
		
		string imageName = FormatParser.ParseImageNameFromTag(sendBubble.message, "[image");

		Debug.Log(imageName);

		ResourceController rc = ResourceController.instance;
		Sprite cameraRollSprite = rc.LoadMultipleSprite(imageName, "camera_roll"); 
		image.sprite = Sprite.Create(cameraRollSprite.texture, cameraRollSprite.rect,cameraRollSprite.pivot);

		fullImagePrefabInstance.GetComponent<AdjustImageSize>().SetTarget(sendImagePictureArea);
		
		int childrenSize = sendImagePictureArea.transform.childCount;
		//Start with the last to put them on trash
		for(int i = childrenSize - 1; i > -1; i--){
			GameObject childToBeDestroyed = sendImagePictureArea.transform.GetChild(i).gameObject;
			//Destroy this gameObject
			Destroy(childToBeDestroyed);
		}
		
		fullImagePrefabInstance.transform.SetParent(sendImagePictureArea.transform, false);

		sendImagePanel.gameObject.SetActive(true);
		sendImageButton.interactable = true;
		sendImageButton.gameObject.SetActive(true);
		sendImageButton.onClick.RemoveAllListeners();
		sendImageButton.onClick.AddListener(() => {
			SoundController.instance.Play("Effects/button_click", false, 1f);
			Answer();
		});
		FilterInputGroup();
	}

	/// <summary>
	/// Returns the click handler for one choice. It marks that button's caret as selected and the
	/// rest as unselected, stores the link and enables confirmation. Picking again before
	/// confirming replaces the choice.
	/// </summary>
	public UnityEngine.Events.UnityAction SelectChoice(PassageLink link, int buttonIndex) {
		return () => {
			foreach (var g in choiceButtons) {
				if (g == choiceButtons[buttonIndex]) {
					g.GetComponent<AnimateChoiceButtonCaret>().Select(true);
				} else {
					g.GetComponent<AnimateChoiceButtonCaret>().Select(false);
				}
			}
			SoundController.instance.Play("Effects/select_choice", false, 1f);
			selectedChoice = link;
			makeChoiceButton.interactable = true;
		};
	}

	/// <summary>
	/// Plays the click sound and starts RemoveChoices, which follows the stored choice.
	/// </summary>
	public void ConfirmChoice() {
		SoundController.instance.Play("Effects/button_click", false, 1f);
		StartCoroutine(RemoveChoices());
	}

	/// <summary>
	/// Disables confirmation so it cannot fire twice while removal runs. Dividers are removed at
	/// once, then each button collapses in turn with its animation reversed. After 0.2 seconds the
	/// stored link is followed.
	/// </summary>
	private IEnumerator RemoveChoices() {
		makeChoiceButton.interactable = false;
		foreach (var divider in choiceDividers) {
			Destroy(divider);
		}
		choiceDividers.Clear();
		foreach (var button in choiceButtons) {
			var apv = button.GetComponent<AnimatePreferedValues>();
			apv.Reverse();
			button.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
			yield return StartCoroutine(apv.Animate());
			button.GetComponent<Button>().onClick.RemoveAllListeners();
			Destroy(button);
		}
		yield return new WaitForSeconds(0.2f);
		makeChoiceButton.gameObject.SetActive(false);
		GotoPassageLink(selectedChoice);
	}

	/// <summary>
	/// True only for exactly one link whose text is "autolink". The first link is read, so the
	/// passage is expected to have at least one link.
	/// </summary>
	private bool IsAutoLink() {
		var linkText = passageLinkResult.links[0].Text.Trim();
		return passageLinkResult.links.Count == 1 && linkText == "autolink";
	}

	/// <summary>
	/// True for a single link whose name contains "victory" or is exactly "gameover".
	/// </summary>
	private bool IsEnding() {
		var linkName = passageLinkResult.links[0].Name.Trim();
		return passageLinkResult.links.Count == 1 && (linkName.Contains("victory") || linkName == "gameover");
	}

	private bool IsVictoryLink() {
		var linkName = passageLinkResult.links[0].Name.Trim();
		return passageLinkResult.links.Count == 1 && linkName.Contains("victory");
	}
	#endregion

	#region Answer
	/// <summary>
	/// Called by the send buttons. Clears write notifications, restores the bubble cap and hides
	/// every input. SendMessage runs up to its first yield inside StartCoroutine, so the bubble is
	/// stored and rendered before sendBubble is cleared.
	/// </summary>
	public void Answer() {

		Contacts.instance.ClearWriteNotifications();

		//Show all messages again
		currentMaxBubbles = maxBubbles;

		//Hide inputs to bring messages to the front
		inputArea.SetActive(false);
		inputTextReveal.Clear();
		sendButton.gameObject.SetActive(false);
		sendImagePanel.gameObject.SetActive(false);
		sendImageButton.gameObject.SetActive(false);

		defaultPanel.SetActive(true);
		
		if (!expanded) {
			expanded = true;
		}
		sendButton.interactable = false;
		StartCoroutine(SendMessage(sendBubble));
		sendBubble = null;
	}

	/// <summary>
	/// Stores and saves the sent bubble, adds any divider and renders it at half opacity. It waits
	/// 0.3 plus a random 0 to 1 seconds (0.8 seconds for a random value of 0.5), then restores full
	/// opacity and advances.
	/// </summary>
	private IEnumerator SendMessage(Bubble bubble) {
		Debug.Log("Send Message");
		Debug.Log(bubble);
		history.bubbles.Add(bubble);
		SaveProgress();
		UpdateTime(bubble.time, bubble.sender != "you" ? bubble.sender : bubble.to);
		var bubbleObject = RenderBubble(bubble);
		if (bubbleObject == null) {
			PrepareNextFrame();
			yield break;
		}
		var chatMessageHelper = bubbleObject.GetComponent<ChatMessageHelper>();
		chatMessageHelper.SetAlpha(0.5f);
        yield return new WaitForSeconds(!isInstantSpeed ? 0.3f + 1f * UnityEngine.Random.value : 0F);
		if (bubbleObject != null) {
			chatMessageHelper.SetAlpha(1f);
		}
		PrepareNextFrame();
	}
	#endregion
    
	#region Link
	/// <summary>
	/// Marks the link name in the $history table, creating it on first use. If the chat is hidden
	/// it retries later. A name containing "victory" is split on '_' and needs a second part:
	/// "gamecomplete" finishes the game, and anything else becomes history.nextChapter. "gameover"
	/// logs telemetry for the last passage reached and shows the game-over view. Any other name
	/// loads that passage from its start.
	/// </summary>
	private void GotoPassageLink(PassageLink link) {
		var name = link.Name;
		ViewController vc = ViewController.instance;
		if (variables["$history"] == null) {
			variables["$history"] = new Hashtable();
		}
		variables.GetHashtable("$history")[link.Name] = true;
		
		if(!vc.IsInView(vc.viewChat)) {
			StartCoroutine(PauseGotoPassage(link));
			return;
		}
		if (name.Trim().ToLower().Contains("victory")) {
			var victoryProps = name.Trim().Split('_');
			if (victoryProps.Length < 2) {
				throw new Exception("No continuation on story with victory.");
			}

			//GAME COMPLETE!
			if (victoryProps[1].ToLower().Contains("gamecomplete")) {
				GameController.instance.CompletedGame();
				TelemetryController.instance.LogEvent("game_complete");
				this.variables["gamecomplete"] = true;
				theEndButton.gameObject.SetActive(true);
				SaveProgress(StoryStatus.COMPLETED);
				vc.ChangeView(vc.viewCompletedGame);
			} else {
				Debug.Log("Victory!");
				SoundController.instance.Play("Combat/siege_won", false, 1f);
				history.nextChapter = victoryProps[1];
				SaveProgress(StoryStatus.COMPLETED);
				vc.ChangeView(vc.viewVictoryScreen);
			}
		} else if(name.Trim().ToLower() == "gameover") {
			// Relies on at least one passage link having been followed before a game over.
			var lastPassageLink = history.passageLinks[history.passageLinks.Count-1];
			var passage = story.GetPassageByName(lastPassageLink.Name);
			TelemetryParameters parameters = new TelemetryParameters();
			parameters.Add("passage_id", passage.Name);
			parameters.Add("chapter_id", story.Name);
			TelemetryController.instance.LogEvent("view_death_screen", parameters);
			Debug.Log("Game Over T_T");
			SoundController.instance.Play("Combat/siege_lost", false, 1f);
			vc.ChangeView(vc.viewGameoverScreen);
		} else {
			Debug.Log("Clicked passage: " + name);
			var passage = story.GetPassageByName(name);
			if (passage == null) {
				Debug.Log("Bad passage link!");	
				return;
			}

			PassageLink previousPassageLink = null;
			if (history.passageLinks.Count > 0) {
				previousPassageLink = history.passageLinks[history.passageLinks.Count-1];
				if (passage.Name.ToLower().Contains("failstate")) {
					var fparameters = new TelemetryParameters();
					fparameters.Add("passage_id", name);
					fparameters.Add("previous_passage_id", previousPassageLink != null ? previousPassageLink.Name : string.Empty);
					fparameters.Add("chapter_id", story.Name);
					TelemetryController.instance.LogEvent("death", fparameters);
				}
			}
			
			TelemetryParameters parameters = new TelemetryParameters();
			parameters.Add("passage_id", name);
			parameters.Add("previous_passage_id", previousPassageLink != null ? previousPassageLink.Name : string.Empty);
			parameters.Add("chapter_id", story.Name);
			TelemetryController.instance.LogEvent("passage_reached", parameters);

			history.passageLinks.Add(link);
			// PIDs are one above the index in story.Passages. For example, PID 5 loads index 4,
			// and the frame defaults to 0.
			ParsePassage(passage.PID -1);
		}
	}

	/// <summary>
	/// Checks every 0.2 seconds and runs the link again once the chat view is back.
	/// </summary>
	private IEnumerator PauseGotoPassage(PassageLink link) {
		while(!ViewController.instance.IsInView(ViewController.instance.viewChat)) {
			yield return new WaitForSeconds(0.2f);
		}
		GotoPassageLink(link);
	}
    #endregion

    #region SAVE
    /// <summary>
    /// Remembers looping sounds so BeginChat can restart them after a load. A loop with "music" in
    /// its name fills the music slot, and any other loop fills the effect slot. A stop or fadeout
    /// with no name replaces both slots; with a name, it replaces whichever slot holds that sound.
    /// </summary>
    private void MemorizeSound(SoundEffect soundEffect) {
		var soundName = soundEffect.sound.ToLower();
		if (soundEffect.type == "loop" || soundEffect.type == "fadeinloop") {
			//start playing music
			if(soundName.Contains("music")) {
				history.lastPlayedMusic = soundEffect;
			} else {
				history.lastPlayedSoundEffect = soundEffect;
			}
		} else if (soundEffect.type == "fadeout" || soundEffect.type == "stop") {
			if(string.IsNullOrEmpty(soundEffect.sound)) {
				history.lastPlayedMusic = soundEffect;
				history.lastPlayedSoundEffect = soundEffect;
			}
			if(soundEffect.sound == history.lastPlayedMusic.sound) {
				history.lastPlayedMusic = soundEffect;
			}
			if(soundEffect.sound == history.lastPlayedSoundEffect.sound) {
				history.lastPlayedSoundEffect = soundEffect;
			}
		}
		SaveProgress();
	}

	/// <summary>
	/// Only the frame needs copying. The history, story and variables objects are passed to
	/// GameController as they are, with status READING unless one is given.
	/// </summary>
	private void SaveProgress(StoryStatus status = StoryStatus.READING) {
		history.currentFrame = currentFrame;
		GameController.instance.SaveCheckPoint(story, history, variables, status);
	}

	/// <summary>
	/// Same as SaveProgress but goes to the death checkpoint save.
	/// </summary>
	private void SaveDeathCheckpoint(StoryStatus status = StoryStatus.READING) {
		history.currentFrame = currentFrame;
        GameController.instance.SaveDeathCheckPoint(story, history, variables, status);
	}
	#endregion
	
	#region Contacts
	/// <summary>
	/// Switches between the log and the last real conversation. When no earlier conversation is
	/// known, it uses the top contact.
	/// </summary>
	public void ToggleLog() {
		if (string.IsNullOrEmpty(previousContact) || previousContact == "log") {
			previousContact = Contacts.instance.GetTopContactName();
		}
		if (activeContact != "log") {
			ChangeContact("log");
		} else {
			ChangeContact(previousContact);
		}
	}

	/// <summary>
	/// Records the previous contact and stores the new one in history. It then updates contacts and
	/// header, refreshes input, bubble and indicator visibility, scrolls to the bottom, updates the
	/// load-more button and timestamp colours, and saves. Bottom is ScrollRect's normalized y of 0.
	/// </summary>
	public void ChangeContact(string contact, bool animate = false) {
		if (contact == "log") {
			logActiveBlip.SetActive(true);
		} else {
			logActiveBlip.SetActive(false);
		}
		previousContact = activeContact;
		activeContact = contact;
		history.activeContact = contact;
		Contacts.instance.Select(contact, animate);
		Header.instance.UpdateHeader(contact);
		FilterInputGroup();
		FilterBubbles();
		FilterAction();
		scrollView.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
		UpdateLoadMoreButton();
		UpdateColorOnTimestamps();
		SaveProgress();   
	}

	/// <summary>
	/// Destroyed objects compare equal to null in Unity and are skipped.
	/// </summary>
	private void FilterBubbles() {
		foreach (var contactName in childrenPerContact.Keys) {
			foreach (var go in childrenPerContact[contactName]) {
				if (go == null)
					continue;
				if (contactName == activeContact || activeContact == "log") {
					go.SetActive(true);
				} else {
					go.SetActive(false);
				}
			}
		}
	}
	#endregion

	#region Message History
	/// <summary>
	/// Raises the cap by 50 and rebuilds the whole chat from history.
	/// </summary>
	public void LoadOldMessages(int howMany) {
		currentMaxBubbles += 50;
		RenderHistory();
	}

	/// <summary>
	/// Destroys every tracked object and replays history.bubbles from a reset clock in two passes.
	/// The first pass counts down from the cap per contact and flags contacts whose counter goes
	/// negative. The second pass counts back up and renders only bubbles with a positive counter.
	/// With a cap of 50 and 60 bubbles, the counter ends at -9 and bubbles 10 to 60 are rendered.
	/// UpdateTime runs for skipped bubbles too, so the clock keeps advancing without drawing their
	/// dividers.
	/// </summary>
	private void RenderHistory() {
		foreach (var go in children) {
			//Remove all buttons listeners
			var button = go.GetComponent<Button>();
			if (button != null) {
				button.onClick.RemoveAllListeners();
			}
			Destroy(go);
		}
		children.Clear();
		childrenPerContact.Clear();
		isContactAboveMaxBubbles.Clear();

		clock.Reset(3, 0, 0);
		var numbersOfBubblePerContact = new Dictionary<string, int>();
		
		foreach (var bubble in history.bubbles) {
			var contact = bubble.Contact();
			if (!numbersOfBubblePerContact.ContainsKey(contact)) {
				numbersOfBubblePerContact.Add(contact, currentMaxBubbles);
			} else {
				numbersOfBubblePerContact[contact]--;
			}

			if (numbersOfBubblePerContact[contact] < 0) {
				isContactAboveMaxBubbles[contact] = true;
			} else {
				isContactAboveMaxBubbles[contact] = false;
			}
		}
		foreach (var bubble in history.bubbles) {
			var contact = bubble.Contact();
			numbersOfBubblePerContact[contact]++;
			var renderBubble = numbersOfBubblePerContact[contact] > 0;
			CheckForNewContact(bubble, false);
			UpdateTime(bubble.time, contact, false, renderBubble);
			if (renderBubble) {   
				RenderBubble(bubble, false, false);
			}
		}
		UpdateLoadMoreButton();
	}

	/// <summary>
	/// Shown only while the open conversation is flagged as having older messages left out.
	/// </summary>
	private void UpdateLoadMoreButton() {
		if (!string.IsNullOrEmpty(activeContact) && isContactAboveMaxBubbles.ContainsKey(activeContact) && isContactAboveMaxBubbles[activeContact]) {
			loadOldMessagesButton.gameObject.SetActive(true);
		} else {
			loadOldMessagesButton.gameObject.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// Who the player is about to address: the pending bubble's recipient, otherwise the lowercased
	/// part before ':' in the first link's name, otherwise lastCommunicatedContact. For example,
	/// "group1:reply" gives "group1".
	/// </summary>
	private string NextContact() {
		string[] nextTarget = passageLinkResult.links[0].Name.Split(':');
		if (sendBubble != null) {
			return sendBubble.to;
		}
		if (nextTarget.Length > 1) {
			return nextTarget[0].ToLower().Trim();
		}
		return lastCommunicatedContact;
	}

	/// <summary>
	/// Decides whether input belongs in the open conversation; the log never gets it. With a
	/// pending bubble, the recipient decides. Otherwise it is true when the link prefix contains
	/// the active name, when there is no prefix and the last contact is active, or for an ending
	/// link.
	/// </summary>
	private bool IsNextContact(string name) {
		if (name == "log")
			return false;
		if (passageLinkResult.links == null && sendBubble == null)
			return false;
		string[] nextTarget = passageLinkResult.links[0].Name.Split(':');
		if (sendBubble != null && sendBubble.to != activeContact)
			return false;
		if (sendBubble != null && sendBubble.to == activeContact)
			return true;
		if (sendBubble != null && ((sendBubble.to.Contains("group") || activeContact.Contains("group")) && sendBubble.to != activeContact)) {
			return false;
		}
		if (sendBubble == null && nextTarget.Length > 1 && nextTarget[0].ToLower().Trim().Contains(activeContact))
			return true;
		if (nextTarget.Length < 2 && lastCommunicatedContact == activeContact)
			return true;
		if (sendBubble == null && IsEnding())
			return true;

		return false;
	}

	/// <summary>
	/// Shows the input in the conversation that IsNextContact picks and the inactive block
	/// everywhere else.
	/// </summary>
	private void FilterInputGroup() {
		ToggleInputGroup(IsNextContact(activeContact));
	}

	private void ToggleInputGroup(bool value) {
		if (value) {
			inputGroup.gameObject.SetActive(true);
			inactiveBlock.SetActive(false);
			expanded = false;
		} else {
			inputGroup.gameObject.SetActive(false);
			inactiveBlock.SetActive(true);
			expanded = true;
		}
	}
	#endregion
	
	#region UI
	/// <summary>
	/// Each frame, keeps the message area's bottom edge at the top of the input panel as that panel
	/// changes height or slides.
	/// </summary>
	private void Update() {
		var bubbleRect = scrollView.GetComponent<RectTransform>();

        var rect = inputPanel.GetComponent<RectTransform>();
		bubbleRect.offsetMin = new Vector2(bubbleRect.offsetMin.x, rect.GetHeight() + rect.anchoredPosition.y);
	}

	/// <summary>
	/// Culls messages far from view. scroll is the distance from the top: with content 4000 high,
	/// view 1000 and position 0.25, scroll is 3000. Objects with an edge strictly between 2000 and
	/// 4500 get alpha 1 and input; all others are made invisible and ignore raycasts. Every tracked
	/// object needs a CanvasGroup.
	/// </summary>
	public void OnScrollChanged() {
		var scrollPosition = Mathf.Clamp01(scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition);
		var chatHeight = chatContent.GetComponent<RectTransform>().GetHeight();
		var scroll = (1f - scrollPosition) * chatHeight;
		var scrollViewHeight = scrollView.GetComponent<RectTransform>().GetHeight();

		var upperLimit = scroll + scrollViewHeight * 1.5f;
		var lowerLimit = scroll - scrollViewHeight;

		int i = 0;
		var l = children.Count;
		for (; i < l; i++) {
			var child = children[i];
			var rect = child.GetComponent<RectTransform>();
			float top = rect.anchoredPosition.y * -1f + rect.GetHeight();
			float bottom = rect.anchoredPosition.y * -1f;

			var visible = false;
			if (top < upperLimit && top > lowerLimit) {
				visible = true;
			} else if (bottom < upperLimit && bottom > lowerLimit) {
				visible = true;
			} else {
				visible = false;
			}

			var canvasGroup = child.GetComponent<CanvasGroup>();
			canvasGroup.interactable = visible;
			canvasGroup.blocksRaycasts = visible;
			canvasGroup.alpha = !visible ? 0 : 1;
		}
	}
	#endregion

	/// <summary>
	/// Does nothing when the size is unchanged. Otherwise it resizes the reveal text and every
	/// message text whose name contains "tmp", then re-runs culling because bubble heights change.
	/// </summary>
	public void RefreshFontsSize() {
		if (FontController.instance.fontSize == currentFontSize)
			return;

		currentFontSize = FontController.instance.fontSize;

		inputTextReveal.Refresh();
		foreach (var child in children) {
			ChatMessageHelper chatMessageHelper = child.GetComponent<ChatMessageHelper>();
			if(chatMessageHelper != null) {
				var containers = chatMessageHelper.container.GetComponentsInChildren<TextMeshProUGUI>();
				foreach(var container in containers) {
					if(container.name.ToLower().Contains("tmp")) {
						container.fontSize = currentFontSize;
					}
				}
			}
		}
		OnScrollChanged();
	}
}
