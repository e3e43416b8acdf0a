/*
 * Holds one exercise state, shared through static fields, and moves it between waiting, playing,
 * paused, stopped, finished, timeout and quitting through static methods that set the state before
 * raising events. Requests that arrive through Communication's events only set flags, and Update
 * turns those flags into the same static calls on the main loop. Update also counts unscaled play
 * time and forces a timeout once a configured session length is reached, and it watches key
 * presses for a fixed sequence. Shutdown ends with CreateSession sending parameters and results.
 */
using UnityEngine;
using UnityEngine.Events;
using Solvira;
using Solvira.PatientManager;

public class ExerciseState : Singleton<ExerciseState>
{
    #region State

    public enum ApplicationState { WaitingForStart, Playing, Paused, Stopped, Finished, Timeout, Quitting }

    /// <summary>
    /// Static, so every instance and subclass shares one state; in this class it changes only
    /// through the transition methods below.
    /// </summary>
    protected static ApplicationState _state = ApplicationState.WaitingForStart;
    public static ApplicationState State { get { return _state; } }
    public static bool Playing => State == ApplicationState.Playing;
    public static bool IsPlaying => State == ApplicationState.Playing;
    public static bool Paused => State == ApplicationState.Paused;
    public static bool IsPaused => State == ApplicationState.Paused;

    /// <summary>
    /// Only Playing pauses, and only Paused or WaitingForStart plays; in Stopped, Finished, Timeout
    /// or Quitting the toggle does nothing.
    /// </summary>
    public static void TogglePlayPause()
    {
        if (State == ApplicationState.Playing) { Pause(); }
        else if (State == ApplicationState.Paused || State == ApplicationState.WaitingForStart) { Play(); }
    }

    /// <summary>
    /// These local events are raised after the state is set, so a listener that reads State sees
    /// the new value.
    /// </summary>
    public static UnityEvent onPlay = new UnityEvent();
    public static UnityEvent onPause = new UnityEvent();
    public static UnityEvent onStop = new UnityEvent();
    public static UnityEvent onFinished = new UnityEvent();
    public static UnityEvent onTimeout = new UnityEvent();
    public static UnityEvent onQuit = new UnityEvent();

    #endregion // State

    #region ElapsedDuration

    /// <summary>
    /// Seconds spent in Playing, summed in Update; nothing in this class resets it, so time keeps
    /// adding up across pause and resume.
    /// </summary>
    protected static float _elapsedDuration = 0;
    public static float ElapsedDuration => _elapsedDuration;
    /// <summary>
    /// The patient manager's actions, set on the socket's thread; Update acts on them. The events
    /// that this class raises itself find the state already set and are ignored.
    /// </summary>
    private bool _playRequested, _pauseRequested, _stopRequested, _quitRequested;

    private void Awake()
    {
        Communication.OnPlay.AddListener(() => { if (State != ApplicationState.Playing) _playRequested = true; });
        Communication.OnPause.AddListener(() => { if (State != ApplicationState.Paused) _pauseRequested = true; });
        Communication.OnStop.AddListener(() => { if (State != ApplicationState.Stopped) _stopRequested = true; });
        Communication.OnQuit.AddListener(() => { if (State != ApplicationState.Quitting) _quitRequested = true; });
    }

    /// <summary>
    /// The int lookup gets, as its second argument, the float lookup of the same key cast to int
    /// (90.7 becomes 90), and the float lookup gets 0; Update treats any result of 0 or less as no
    /// time limit.
    /// </summary>
    protected virtual int SESSION_DURATION => GPv3.TryGetParameter("SESSION_DURATION", (int)GPv3.TryGetParameter("SESSION_DURATION", 0f));

    private void Update()
    {
        // Flags are handled in a fixed order, so if play and stop are both requested in one frame
        // the state ends as Stopped, and a quit request wins over all of them.
        if (_playRequested) { _playRequested = false; Play(); }
        if (_pauseRequested) { _pauseRequested = false; Pause(); }
        if (_stopRequested) { _stopRequested = false; Stop(); }
        if (_quitRequested) { _quitRequested = false; Quit(); }

        // Time advances only while Playing and uses unscaled time, so Time.timeScale doesn't
        // stretch the session; with SESSION_DURATION 60, the frame where the total reaches 60
        // seconds calls Timeout.
        if (_state == ApplicationState.Playing)
        {
            _elapsedDuration += Time.unscaledDeltaTime;
            if (SESSION_DURATION > 0 && _elapsedDuration >= SESSION_DURATION) { Timeout(); }
        }

        UpdateSpecialInputs();
    }

    #endregion // ElapsedDuration

    #region Methods

    /// <summary>
    /// Each transition returns at once if the state is already its target, so repeated calls raise
    /// no events twice; the Communication event is raised before the local one.
    /// </summary>
    public static void Play()
    {
        if (State != ApplicationState.Playing)
        {
            _state = ApplicationState.Playing;
            if (Communication.OnPlay != null) { Communication.OnPlay.Invoke(); }
            if (onPlay != null) { onPlay.Invoke(); }
        }
    }

    public static void Pause()
    {
        if (State != ApplicationState.Paused)
        {
            _state = ApplicationState.Paused;
            if (Communication.OnPause != null) { Communication.OnPause.Invoke(); }
            if (onPause != null) { onPause.Invoke(); }
        }
    }

    public static void Stop()
    {
        if (State != ApplicationState.Stopped)
        {
            _state = ApplicationState.Stopped;
            if (Communication.OnStop != null) { Communication.OnStop.Invoke(); }
            if (onStop != null) { onStop.Invoke(); }
        }
    }

    /// <summary>
    /// Unlike Play, Pause, Stop and Quit, finishing raises only the local event and invokes nothing
    /// on Communication.
    /// </summary>
    public static void Finished()
    {
        if (State != ApplicationState.Finished)
        {
            _state = ApplicationState.Finished;
            if (onFinished != null) { onFinished.Invoke(); }
        }
    }

    /// <summary>
    /// onTimeout runs while State is still Timeout; Quit then moves the state to Quitting and
    /// raises the quit events.
    /// </summary>
    protected static void Timeout()
    {
        if (State != ApplicationState.Timeout)
        {
            _state = ApplicationState.Timeout;
            if (onTimeout != null) { onTimeout.Invoke(); }
            Quit();
        }
    }

    /// <summary>
    /// Application.Quit comes last, so both quit events have run before shutdown starts.
    /// </summary>
    public static void Quit()
    {
        if (State != ApplicationState.Quitting)
        {
            _state = ApplicationState.Quitting;
            if (Communication.OnQuit != null) { Communication.OnQuit.Invoke(); }
            if (onQuit != null) { onQuit.Invoke(); }

            Application.Quit();
        }
    }

    /// <summary>
    /// Raises the quit events for shutdowns that didn't go through Quit; after Quit the state is
    /// already Quitting, so they aren't raised twice, and CreateSession runs in both cases.
    /// </summary>
    protected virtual void OnApplicationQuit()
    {
        if (State != ApplicationState.Quitting)
        {
            _state = ApplicationState.Quitting;
            if (Communication.OnQuit != null) { Communication.OnQuit.Invoke(); }
            if (onQuit != null) { onQuit.Invoke(); }
        }

        CreateSession();
    }

    public virtual void CreateSession()
    {
        // Parameters are sent before results, and the log line runs only if neither call throws.
        Communication.UpdateAllParametersSync();
        Communication.UpdateAllResultsSync();
        Debug.Log("[Quit] Parameter and results correctly sent.");
    }

    #endregion // Methods

    #region SpecialEvents

    public static UnityEvent onSpecialEventHandled = new UnityEvent();
    /// <summary>
    /// Each entry is cast to KeyCode and must be matched in order; special_event_index is the
    /// position of the next expected key.
    /// </summary>
    private readonly int[] special_event_chain = { 273, 273, 274, 274, 276, 275, 276, 275, 98, 97 };
    private int special_event_index = 0;

    /// <summary>
    /// Runs every frame in any state. A frame with a new key press advances the index if the
    /// expected key is held and otherwise restarts at 0; after the tenth match
    /// onSpecialEventHandled fires and the index resets, so the sequence can be entered again.
    /// </summary>
    private void UpdateSpecialInputs()
    {
        if (Input.anyKeyDown)
        {
            if (Input.GetKey((KeyCode)special_event_chain[special_event_index]))
            {
                special_event_index++;
                if (special_event_index == special_event_chain.Length)
                {
                    onSpecialEventHandled.Invoke();
                    special_event_index = 0;
                }
            }
            else { special_event_index = 0; }
        }
    }

    #endregion // SpecialEvents
}
