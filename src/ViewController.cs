/*
 * Keeps a single persistent controller that switches between the screens held in its View fields
 * and records a back history. ChangeView picks a transition for the pair of screens in Animate,
 * calls Exit on the old view and Enter on the new one, and pushes the old view onto previousViews.
 * OnBack and the Escape key pop that history, and Escape on an empty history asks whether to quit
 * instead. SetBackView and ClearHistory reset the history from outside.
 */
using UnityEngine;

public class ViewController : MonoBehaviour
{
    public static ViewController instance;

    public View viewMenuStart;
    public View viewOptions;
    public View viewChat;
    public View viewVictoryScreen;
    public View viewGameoverScreen;
    public View viewCompletedGame;
    public View viewAboutEvdedor;
    public View viewCredits;
    public View viewMoreGames;
    public View viewProfile;
    public View viewChapters;
    public View viewCameraRoll;

    private View currentView;

    /// <summary>
    /// Back history used as a stack: the last entry is the view Back returns to.
    /// </summary>
    private System.Collections.Generic.List<View> previousViews =
        new System.Collections.Generic.List<View>();

    /// <summary>
    /// The first instance becomes the static instance and survives scene loads; any later one
    /// destroys its own component, not its object.
    /// </summary>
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

    /// <summary>
    /// Start turns every view on; Init is its reverse and turns them all off.
    /// </summary>
    private void Start()
    {
        viewMenuStart.SetActive(true);
        viewOptions.SetActive(true);
        viewChat.SetActive(true);
        viewVictoryScreen.SetActive(true);
        viewGameoverScreen.SetActive(true);
        viewCredits.SetActive(true);
        viewMoreGames.SetActive(true);
        viewAboutEvdedor.SetActive(true);
        viewProfile.SetActive(true);
        viewChapters.SetActive(true);
        viewCameraRoll.SetActive(true);
        viewCompletedGame.SetActive(true);
    }

    public void Init()
    {
        viewMenuStart.SetActive(false);
        viewOptions.SetActive(false);
        viewChat.SetActive(false);
        viewVictoryScreen.SetActive(false);
        viewGameoverScreen.SetActive(false);
        viewCredits.SetActive(false);
        viewMoreGames.SetActive(false);
        viewAboutEvdedor.SetActive(false);
        viewProfile.SetActive(false);
        viewChapters.SetActive(false);
        viewCameraRoll.SetActive(false);
        viewCompletedGame.SetActive(false);
    }

    public void ChangeView(View view)
    {
        // Returning here also skips the history push, so reselecting the current view changes
        // nothing.
        if (view == currentView)
        {
            return;
        }

        // Runs before Exit and Enter, while currentView still names the view being left.
        Animate(view, currentView);

        if (currentView != null)
        {
            currentView.Exit();
            previousViews.Add(currentView);
        }

        view.Enter();
        currentView = view;
    }

    public void OnBack()
    {
        if (previousViews.Count > 0)
        {
            // Example: history [Menu, Chat] while Options shows; Back pops Chat, ChangeView pushes
            // Options, and the second RemoveAt drops that push, leaving [Menu] with Chat shown.
            View viewToPopulate =
                previousViews[previousViews.Count - 1];

            previousViews.RemoveAt(previousViews.Count - 1);

            ChangeView(viewToPopulate);

            previousViews.RemoveAt(previousViews.Count - 1);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // An empty history means there is nowhere to go back to, so Escape offers to quit; the
            // second callback quits and the first does nothing.
            if (previousViews.Count == 0)
            {
                ModalController.instance.CreateDialog("Exit Game", "Are you sure you want to exit the game?", "Yes",
                    delegate {  },
                    delegate { Application.Quit();});
            }
            else if (previousViews.Count > 0)
            {
                OnBack();
            }
        }
    }

    /// <summary>
    /// Chooses the transition for a (target, current) pair; pairs with no case fall to the last
    /// branch, which hides the current view, if any, and shows the target without animation.
    /// </summary>
    private void Animate(View view, View currentView)
    {
        if (view == viewChat && currentView == viewMenuStart)
        {
            view.SetActive(true);
            currentView.GetComponent<AnimateScreen>().AnimateUpFromCenter();
        }
        else if (view == viewOptions && currentView == viewChat)
        {
            view.GetComponent<AnimateScreen>().AnimateLeftFromRight(true);
            currentView.GetComponent<AnimateScreen>().AnimateLeftFromCenter(true);
        }
        else if (view == viewChat && currentView == viewOptions)
        {
            view.GetComponent<AnimateScreen>().AnimateRightFromLeft(true);
            currentView.GetComponent<AnimateScreen>().AnimateRightFromCenter();
        }
        else if (view == viewProfile && currentView == viewChat)
        {
            // Profile slides in over the chat, which is left as it is; coming back only hides the
            // profile.
            view.GetComponent<AnimateScreen>().AnimateRightFromLeft(true);
        }
        else if (view == viewChat && currentView == viewProfile)
        {
            currentView.SetActive(false);
        }
        else if (view == viewCameraRoll && currentView == viewChat)
        {
            view.GetComponent<AnimateScreen>().AnimateRightFromLeft(true);
        }
        else if (view == viewChat && currentView == viewCameraRoll)
        {
            currentView.SetActive(false);
        }
        else if ((view == viewChapters || view == viewAboutEvdedor
            || view == viewCredits || view == viewMoreGames) && currentView == viewOptions)
        {
            view.GetComponent<AnimateScreen>().AnimateLeftFromRight(true);
            currentView.GetComponent<AnimateScreen>().AnimateLeftFromCenter();
        }
        else if (view == viewOptions && (currentView == viewChapters || currentView == viewAboutEvdedor || currentView == viewCredits
            || currentView == viewMoreGames))
        {
            view.GetComponent<AnimateScreen>().AnimateRightFromLeft(true);
            currentView.GetComponent<AnimateScreen>().AnimateRightFromCenter();
        }
        else if (view == viewChat && currentView == viewChapters)
        {
            view.GetComponent<AnimateScreen>().AnimateRightFromLeft(true);
            currentView.GetComponent<AnimateScreen>().AnimateRightFromCenter();
        }
        else if (view == viewGameoverScreen && currentView == viewChat)
        {
            // The game-over screen is shown on top of the chat without hiding it.
            view.SetActive(true);
        }
        else if (view == viewChat && currentView == viewGameoverScreen)
        {
            currentView.SetActive(false);
            view.SetActive(true);
        }
        else if (view == viewCompletedGame && currentView == viewChat)
        {
            view.SetActive(true);
        }
        else if (view == viewMenuStart && currentView == viewCompletedGame)
        {
            view.GetComponent<AnimateScreen>().Center(true);
            currentView.SetActive(false);
        }
        else if (view == viewMenuStart && currentView == viewChat)
        {
            view.GetComponent<AnimateScreen>().Center(true);
            currentView.SetActive(false);
        }
        else
        {
            if (currentView != null)
            {
                currentView.SetActive(false);
            }

            view.SetActive(true);
        }
    }

    public bool IsInView(View view)
    {
        return view == currentView;
    }

    /// <summary>
    /// Replaces the history with one entry, so the next Back or Escape goes to that view.
    /// </summary>
    public void SetBackView(View view)
    {
        previousViews.Clear();
        previousViews.Add(view);
    }

    public void ClearHistory()
    {
        // With the history empty, the next Escape opens the quit dialog.
        previousViews.Clear();
    }
}
