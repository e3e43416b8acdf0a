/*
 * Keeps the session's paused, started and quit state in a persistent singleton that starts paused.
 * The Space key and Communication's play, pause, stop and quit commands act in Update, through the
 * buttons' onClick or Quit. The commands themselves only set request flags.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira;
using Solvira.PatientManager;

public class GameState : PersistentSingleton<GameState>
{
	public Button startButton;
	public Button pauseButton;

	private bool paused = true;
	private bool quit = false;
	private bool start = false;
	// Set by the patient manager's actions, on the socket's thread; Update acts on them.
	private bool playRequested, pauseRequested, quitRequested;

	private KeyCode PauseKey => KeyCode.Space;


	protected override void Awake()
	{
		base.Awake();
		paused = true;
		quit = false;
		start = false;
		Communication.OnPlay.AddListener(() => playRequested = true);
		Communication.OnPause.AddListener(() => pauseRequested = true);
		Communication.OnStop.AddListener(() => quitRequested = true);
		Communication.OnQuit.AddListener(() => quitRequested = true);
	}

	public void Update()
	{
		if (Input.GetKeyDown(PauseKey)) {
			if(paused) {
				startButton.onClick.Invoke();

			} else {
				pauseButton.onClick.Invoke();
			}
		}

		// A request that does not fit the current state is dropped, since all three flags clear
		// every frame.
		if (playRequested && paused) startButton.onClick.Invoke();
		if (pauseRequested && !paused) pauseButton.onClick.Invoke();
		if (quitRequested) Quit();
		playRequested = pauseRequested = quitRequested = false;
	}

	public bool IsPaused()
	{
		return paused;
	}

	public bool IsQuit()
	{
		return quit;
	}

	public bool IsStarted()
	{
		return start;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Unpause()
	{
		// start stays true once the game has been unpaused.
		start = true;
		paused = false;
	}

	public void Quit()
	{
		quit = true;
	}
}
