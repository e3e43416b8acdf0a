/*
 * Runs one exercise session. BallResult counts hits and misses per limb, which show on the score
 * texts, and the timer counts down until the session ends and the application quits. On quit, the
 * results and zone data are sent through GPv3. The launcher pivot is placed around the world
 * origin from the stored distance and angle, limited per sport. New parameters arrive in
 * SetParams, which raises flags that Update consumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Solvira;
using Solvira.Device.Tracker;
using Solvira.PatientManager;
using Solvira.Tools;
using PatientManager = Solvira.PatientManager;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Raised by SetParams; the next Update fires onSportChange, schedules an instant launcher
	/// placement and clears it.
	/// </summary>
	public static bool SPORT_DIRTY = false;

	[SerializeField]
    private SteamVR_Recenter recenter;

	public static float RADIUS_COLLIDER = 0.12f;

	/// <summary>
	/// Copied from _ballCorrection every Update, so inspector changes apply while running.
	/// </summary>
	public static float BALL_CORRECTION;

	[SerializeField]
    private float _ballCorrection;

	[SerializeField]
	public UnityEvent<Sport> onSportChange = new UnityEvent<Sport>();

	[SerializeField]
    private SpawnManager spawnManager;

	[SerializeField]
    private PreviewAreaManager previewAreaManager;

	[SerializeField]
	private SoundManager soundManager;

	[SerializeField]
	private ResultLimb[] results;
	[SerializeField]
	private Text resultTotal;
	[SerializeField]
	private Text resultTime;

	[SerializeField]
	private TextMeshProUGUI scoreText;
	[SerializeField]
	private Text rateDetailsText;
	[SerializeField]
	private string frequencyLabel;
	[SerializeField]
	private string spawnRateLabel;
	private float originalFontSize;
	private Vector3 originalPosition;

	[SerializeField]
	private GameObject scoreScreen;
	[SerializeField]
	private Material scoredMaterial;
	[SerializeField]
	private Material missedMaterial;
	[SerializeField]
	public UnityEvent onCalibrate = new UnityEvent();

	[SerializeField]
	private GameObject launcher;
	[SerializeField]
	private GameObject launcherPivot;

	/// <summary>
	/// Where the balls leave from.
	/// </summary>
	public Transform Launcher => launcher.transform;

	private Vector3 launcherObjective;
	private bool launcherAtPosition = true;
	/// <summary>
	/// Set from SessionDuration by SetParams; with a duration of 0 it goes negative and holds minus
	/// the elapsed time.
	/// </summary>
	private float timeLeft;
	private bool initLauncherMovement;

	/// <summary>
	/// Zones deleted in the preview that had a hit or miss, merged into the results on quit.
	/// </summary>
	private List<CircleZone> savedCircleZone = new List<CircleZone>();

	/// <summary>
	/// Indexed by Limb value. Hits and misses count under the zone's limb, and indices 4 and 5 are
	/// sent as combined hands and feet. _hitBallsNoCombined counts under the limb that made the hit
	/// and feeds the per-limb texts.
	/// </summary>
	private int[] _hitBalls = new int[Enum.GetNames(typeof(Limb)).Length];
	private int[] _hitBallsNoCombined = new int[Enum.GetNames(typeof(Limb)).Length];
	private int _hitBombs;
    private int[] _missedBalls = new int[Enum.GetNames(typeof(Limb)).Length];
    
	private Coroutine flashingCoroutine;
    [SerializeField]
    private List<LimbCollisionHandler> limbCollisionHandlers;

	[Serializable]
	public class ResultLimb
	{
		[SerializeField]
		public Text resultValue;
		[SerializeField]
		public Limb limb;
	}

	[Serializable]
	public class SportScoreTextScale
	{
		[SerializeField]
		public Sport sport;
		[SerializeField]
		public float textScale = 1;
	}

	[SerializeField]
	public Vector3 scoreTextOffset = new Vector3(0, -0.2f, -2f);
	[SerializeField]
	public List<SportScoreTextScale> scoreTextScaleBySport = new List<SportScoreTextScale>();

	private void Awake()
	{
		// Seeds Unity's random generator with the current millisecond, a value from 0 to 999.
		UnityEngine.Random.InitState(DateTime.Now.Millisecond);
		timeLeft = 0;

        originalFontSize = scoreText.fontSize;
	    originalPosition = scoreText.transform.position;
	}

	// Start is called before the first frame update
	private void Start()
	{

		calibrationKey = Solvira.Tools.Projects.GetProject().PackageData.recenter_KeyCode;

		PersistentSingleton<Variables>.Instance.OnInitialization.AddListener(SetParams);

		UpdateScore();

		// Preview zone edits go straight into Variables, and a deleted zone is kept only if a ball
		// was scored on it.
		previewAreaManager.OnZonesUpdate.AddListener(delegate (List<CircleZone> zones) { PersistentSingleton<Variables>.Instance.CircleZones = zones; });
		previewAreaManager.OnZoneDelete.AddListener(delegate (CircleZone zone) {
			if (zone.MissedBalls > 0 || zone.HitBalls > 0) {
				savedCircleZone.Add(zone);
			}
		});

		StartCoroutine(WaitForCalibration());
	}
    private bool _firstCalibrationDone;
	/// <summary>
	/// After half a second, calls Calibrate only if the key or an earlier Calibrate has not set the
	/// flag meanwhile.
	/// </summary>
	IEnumerator WaitForCalibration()
	{
		if (!_firstCalibrationDone) {
			yield return new WaitForSeconds(0.5f);
		}
		if (!_firstCalibrationDone) {
			Calibrate();
		}
	}
	// Update is called once per frame
	private KeyCode calibrationKey;
	private void Update() {
		// The key only sets the flag here, which cancels the pending automatic Calibrate.
		if (!_firstCalibrationDone && Input.GetKeyDown(calibrationKey)) {
			_firstCalibrationDone = true;
		}

		if (_setParamsOnMainThread) {
			SetParamsMainThread();
			_setParamsOnMainThread = false;
        }

		BALL_CORRECTION = _ballCorrection;

		// The timer stands still while paused, and GameState starts paused.
		if (!PersistentSingleton<GameState>.Instance.IsPaused())
			timeLeft -= Time.deltaTime;

		// A custom TimeSpan format prints no sign, so -75.3 shows as 1:15 s.
		resultTime.text = TimeSpan.FromSeconds(timeLeft).ToString("m\\:ss") + " s";

		// && binds tighter than ||, so any quit ends the game, and so does a nonzero duration
		// running out.
		if ((PersistentSingleton<Variables>.Instance.SessionDuration == 0 && PersistentSingleton<GameState>.Instance.IsQuit())
			|| (PersistentSingleton<Variables>.Instance.SessionDuration != 0 && timeLeft < 0 || PersistentSingleton<GameState>.Instance.IsQuit()))
			GameOver();

		// _Rotation grows by 0.1 per second of game time.
		RenderSettings.skybox.SetFloat("_Rotation", Time.time * 0.1f);

		// Sport handlers run first; the launcher is placed 0.1 s later under the new sport's
		// limits.
		if (SPORT_DIRTY) {
			onSportChange.Invoke(PersistentSingleton<Variables>.Instance.Sport);
			StartCoroutine(RecomputeLauncherAfterSportChange());
			SPORT_DIRTY = false;
		}

		// Moves and scales the score text to the new anchor and makes that the shake origin; the
		// flag clears even for a null anchor.
		if (LoadSportScene.ANCHOR_DIRTY) {
			Transform anchor = LoadSportScene.ANCHOR;

			if (anchor != null) {
				var value = GetTextScale(PersistentSingleton<Variables>.Instance.Sport);
				originalPosition = anchor.position + scoreTextOffset;
				if (scoreText != null) {
					scoreText.transform.position = originalPosition;
					scoreText.transform.localScale = new Vector3(value, value, value);
				}
			}

			LoadSportScene.ANCHOR_DIRTY = false;
        }
    }

    private void FixedUpdate()
    {
        // Moves at 10 units per second, facing this object, and stops the move sound within 0.01.
        if (!launcherAtPosition)
        {
            launcherPivot.transform.position = Vector3.MoveTowards(launcherPivot.transform.position, launcherObjective, 10 * Time.fixedDeltaTime);

            launcherPivot.transform.LookAt(transform.position);

            if (Vector3.Distance(launcherPivot.transform.position, launcherObjective) < 0.01f)
            {
                soundManager.StopLauncherMovement();
                launcherAtPosition = true;
            }
        }
    }

	private void OnApplicationQuit()
	{
		// With no positive duration the negated timer is the elapsed time; otherwise 300 with 42.7
		// left gives 300 - 42 = 258.
		if (PersistentSingleton<Variables>.Instance.SessionDuration <= 0) {
			PatientManager.GPv3.TrySetResult("time_elapsed", (int)-timeLeft);
		} else {
			PatientManager.GPv3.TrySetResult("time_elapsed", PersistentSingleton<Variables>.Instance.SessionDuration - (int)timeLeft);
		}

		string[] limbs_name = new string[] {
			"left_hand",
			"right_hand",
			"left_foot",
			"right_foot"
		};
		string[] limbs_suffix = new string[] {
			"hits",
			"misses"
		};

		for (int i = 0; i < limbs_name.Length; i++) {
			PatientManager.GPv3.TrySetResult($"{limbs_name[i]}_{limbs_suffix[0]}", _hitBalls[i]);
			PatientManager.GPv3.TrySetResult($"{limbs_name[i]}_{limbs_suffix[1]}", _missedBalls[i]);
		}
		PatientManager.GPv3.TrySetResult("combined_hands_hits", _hitBalls[4]);
		PatientManager.GPv3.TrySetResult("combined_hands_misses", _missedBalls[4]);
		PatientManager.GPv3.TrySetResult("combined_feet_hits", _hitBalls[5]);
		PatientManager.GPv3.TrySetResult("combined_feet_misses", _missedBalls[5]);

		//Get current zones and make a list all zones with their id :
		List<CircleZone> currentZones = PersistentSingleton<Variables>.Instance.CircleZones;
		// Saved deleted zones get ids above the current zones' highest id so the two lists merged
		// below never share an id, e.g. current ids 1, 2 give saved ids 3, 4, ...
		for(int i = 0; i < savedCircleZone.Count; i++) {
			//rebase index to append to current zones
			savedCircleZone[i].Id = i + 1 + currentZones.Select(zone => zone.Id).DefaultIfEmpty(-1).Max();
		}
		//append
		foreach (CircleZone zone in currentZones) {
			// With no current zones, the -1 default numbered the saved ones from 0.
			savedCircleZone.Add(zone);
		}

		// For example, 30 hits and 10 misses give 75; with no balls it is 0.
		int totalAmountOfBalls = _hitBalls.Sum() + _missedBalls.Sum();
		if(totalAmountOfBalls == 0) {
			PatientManager.GPv3.TrySetResult("total_success_rate", 0f);
		} else {
			PatientManager.GPv3.TrySetResult("total_success_rate", _hitBalls.Sum() / (float)totalAmountOfBalls * 100f);
		}
		PatientManager.GPv3.TrySetResult<object>("circle_zone_data", CircleZone.ToJsonArray(savedCircleZone));
		PatientManager.Communication.UpdateAllResults();

		PersistentSingleton<Variables>.Instance.CircleZones = previewAreaManager.circleZones;
		PatientManager.Communication.UpdateAllParameters();

		Debug.Log("Application ending after " + Time.time + " seconds");
	}

	public void GameOver()
	{
		Application.Quit();
	}

	/// <summary>
	/// A bomb counts only when hit, as a miss plus a bomb hit; a missed bomb changes nothing. A
	/// normal ball counts a hit or a miss, and a hit also counts under controllerLimb when given.
	/// </summary>
	public void BallResult(CircleZone zone, bool isHit, bool isBomb = false, Limb? controllerLimb = null)
	{
        if (isBomb)
        {
            if (isHit)
            {
                TriggerScoreScreenAnimation(false);
                _missedBalls[zone.Limb]++;
                zone.MissedBalls++;
                _hitBombs++;
            }
        }
        else
        {
            if (!isHit) {
                TriggerScoreScreenAnimation(false);
                _missedBalls[zone.Limb]++;
                zone.MissedBalls++;
            } else {
                TriggerScoreScreenAnimation(true);
                _hitBalls[zone.Limb]++;
                if (controllerLimb.HasValue)
                {
                    _hitBallsNoCombined[(int)controllerLimb.GetValueOrDefault()]++;
                }
                zone.HitBalls++;
            }
        }


		UpdateScore();
	}

	/// <summary>
	/// The total counts hits and misses together, so the score reads e.g. 7/10.
	/// </summary>
	void UpdateScore()
	{
		foreach (ResultLimb resultLimb in results) {
			resultLimb.resultValue.text = _hitBallsNoCombined[(int)resultLimb.limb].ToString();
		}

		int totalAmountofBalls = _hitBalls.Sum() + _missedBalls.Sum();
		resultTotal.text = totalAmountofBalls.ToString();

		scoreText.text = _hitBalls.Sum() + "/" + totalAmountofBalls;
	}

	private bool _setParamsOnMainThread = false;
	void SetParamsMainThread()
	{
		UpdateSpawnRateDetailsText(PersistentSingleton<Variables>.Instance.SpawnRate);
		ComputeLauncherObjective();
    }

	/// <summary>
	/// Restarts the timer, zeroes the per-zone counts and rebuilds the preview zones; the per-limb
	/// counters are not zeroed. Spawn text and launcher wait for Update.
	/// </summary>
	void SetParams()
	{
		SPORT_DIRTY = true;
		timeLeft = PersistentSingleton<Variables>.Instance.SessionDuration;

		ResetScore();

		previewAreaManager.InitZones(PersistentSingleton<Variables>.Instance.CircleZones);

		_setParamsOnMainThread = true;
	}

	void ResetScore()
	{
		foreach (CircleZone circleZone in PersistentSingleton<Variables>.Instance.CircleZones) {
			circleZone.MissedBalls = 0;
			circleZone.HitBalls = 0;
		}
	}

	/// <summary>
	/// Needs a Renderer with at least two materials. Flashes the second one after stopping the
	/// previous flash, then pulses the text on a score or shakes it on a miss.
	/// </summary>
	public void TriggerScoreScreenAnimation(bool scored) {
		if (scoreScreen != null) {
			var renderer = scoreScreen.GetComponent<Renderer>();
			if (renderer != null && renderer.materials.Length > 1) {
				Material material = scored ? scoredMaterial : missedMaterial;
				if (flashingCoroutine != null) {
					StopCoroutine(flashingCoroutine);
				}
				flashingCoroutine = StartCoroutine(FadeInToColorFadeOutToWhite(renderer.materials[1], material.color, 1.5f));

                if (scored)
                {
                    StartCoroutine(IncreaseDecreaseFontSize(0.7f));
                }
                else
                {
                    StartCoroutine(ShakeText(0.2f));
                }
            }
		}
	}

	/// <summary>
	/// Below 0.99 the {} gets 1/spawnRate, e.g. 0.5 gives 2.0. Above 1.01 it gets the rate itself.
	/// In between, a fixed text is used, and the rate with its unit is appended in grey.
	/// </summary>
	public void UpdateSpawnRateDetailsText(float spawnRate)
	{
		string str;
		if(spawnRate < 0.99f) { //x-per ball
			str = PatientManager.GPv3.GetTranslation(frequencyLabel).Replace("{}", (1f / spawnRate).ToString("0.0"));
		}else if(spawnRate > 1.01f) { // x balls per second
			str = PatientManager.GPv3.GetTranslation(spawnRateLabel).Replace("{}", spawnRate.ToString("0.0"));
		} else { //one-per-second
			str = PatientManager.GPv3.GetTranslation("spawn_rate_one_details");
		}
		//Append spawn value with color
		str += $" <color=#909090ff>({spawnRate.ToString("0.0") + (PatientManager.GPv3.GetParameterConstraint("spawn_rate").unit)})</color>";
		rateDetailsText.text = str;
    }

	/// <summary>
	/// Real time, so a zero timeScale does not hold it back.
	/// </summary>
	IEnumerator RecomputeLauncherAfterSportChange()
	{
		yield return new WaitForSecondsRealtime(0.1f);
		ComputeLauncherObjective(true);
	}

	/// <summary>
	/// Biking caps the absolute angle by distance, the first matching row winning, and keeps the
	/// sign: -38 at 19 first matches dist &gt; 18, giving -35. Fencing caps the distance at small
	/// angles: 30 at 12 degrees becomes 28. Other sports pass unchanged.
	/// </summary>
	void GetLauncherDistAndAngleLimitedBySport(out float dist, out float angle)
	{
		var sport = PersistentSingleton<Variables>.Instance.Sport;
		dist = PersistentSingleton<Variables>.Instance.LaunchDistance;
		angle = PersistentSingleton<Variables>.Instance.LaunchSidewaysAngle;
		var tempAngle = Mathf.Abs(angle);
		var sign = Mathf.Sign(angle);
		if (sport == Sport.Biking) 
		{
			if (tempAngle > 20 && dist > 27) {
				angle = 20;
			} else if (tempAngle > 25 && dist > 23) {
				angle = 25;
			} else if (tempAngle > 30 && dist > 20) {
				angle = 30;
			} else if (tempAngle > 35 && dist > 18) {
				angle = 35;
			} else if (tempAngle > 40 && dist > 16) {
				angle = 40;
			} else if (tempAngle > 45 && dist > 15) {
				angle = 45;
			}else {
				angle = tempAngle;
			}
			angle = Mathf.Sign(sign) * angle;
		} 
		else if (sport == Sport.Fencing) 
		{
            if (dist > 27 && tempAngle < 10)
            {
                dist = 27;
            }
            else if (dist > 28 && tempAngle < 15)
            {
                dist = 28;
            }
            else if (dist > 29 && tempAngle < 25)
            {
                dist = 29;
            }
        }
	}

	/// <summary>
	/// Angle 0 puts the target at (0, 0, dist); 30 degrees at 20 gives about (10, 0, 17.3). The
	/// first placement and instant calls snap the pivot. Otherwise, a target more than 0.01 away
	/// starts the sound and lets FixedUpdate move it.
	/// </summary>
	public void ComputeLauncherObjective(bool instant = false)
	{
		float dist, angle;
		GetLauncherDistAndAngleLimitedBySport(out dist, out angle);

		var offsetAngle = (-angle + 90) * Mathf.Deg2Rad;
		float xOffsetOnGround = (dist * Mathf.Cos(offsetAngle));
		float zOffsetOnGround = (dist * Mathf.Sin(offsetAngle));
		launcherObjective = new Vector3(xOffsetOnGround, 0f, zOffsetOnGround);

		if (!initLauncherMovement | instant)
		{
            launcherPivot.transform.position = launcherObjective;
            launcherPivot.transform.LookAt(transform.position);
			initLauncherMovement = true;
			launcherAtPosition = true;
            return;
        }

        if (Vector3.Distance(launcherPivot.transform.position, launcherObjective) > 0.01f)
		{
			soundManager.StartLauncherMovement();
			launcherAtPosition = false;
		}
	}

	/// <summary>
	/// Truncates, e.g. 17.8 is stored as 17.
	/// </summary>
	public void MoveLauncher(float z)
	{
		PersistentSingleton<Variables>.Instance.LaunchDistance = (int)z;
		ComputeLauncherObjective();
	}

	public void MoveLauncherSideways(float y)
	{
		PersistentSingleton<Variables>.Instance.LaunchSidewaysAngle = (int)y;
		ComputeLauncherObjective();
	}

	/// <summary>
	/// Fades in over a tenth of duration, then to white over the whole duration: 0.15 s and 1.5 s
	/// for 1.5. Clears flashingCoroutine at the end.
	/// </summary>
	public IEnumerator FadeInToColorFadeOutToWhite(Material originalMaterial, Color color, float duration) {
		Color originalColor = originalMaterial.color;
		float startTime = 0f;

		// Fade In
		float inDuration = duration * 0.1f;
		while (startTime < inDuration) {
			if (originalMaterial != null) originalMaterial.color = Color.Lerp(originalColor, color, startTime / inDuration);
			startTime += Time.deltaTime;
			yield return null;
		}

		// Fade Out
		startTime = 0f;
		while (startTime < duration) {
			if (originalMaterial != null) originalMaterial.color = Color.Lerp(color, Color.white, startTime / duration);
			startTime += Time.deltaTime;
			yield return null;
		}

		flashingCoroutine = null;
	}

    /// <summary>
    /// Grows the font to 1.2 times over 0.051 s and shrinks it over duration. It then sets the
    /// exact original size, since the lerp stops short of its end.
    /// </summary>
    public IEnumerator IncreaseDecreaseFontSize(float duration)
    {
        float elapsedTime = 0.0f;
	    float fontScale = 1.2f;
        // Increase the font size
        float increaseDuration = 0.051f;
        while (elapsedTime < increaseDuration)
        {
            float newSize = Mathf.Lerp(originalFontSize, originalFontSize * fontScale, elapsedTime / increaseDuration);
            scoreText.fontSize = newSize;

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Return the font size to its original size
        float returnDuration = 0.1f;
        returnDuration = duration;
        float returnElapsedTime = 0.0f;
        while (returnElapsedTime < returnDuration)
        {
            float newSize = Mathf.Lerp(originalFontSize * fontScale, originalFontSize, returnElapsedTime / returnDuration);
            scoreText.fontSize = newSize;

            returnElapsedTime += Time.deltaTime;
            yield return null;
        }
	    scoreText.fontSize = originalFontSize;
    }

    /// <summary>
    /// Jitters within 0.1 of originalPosition each frame until duration runs out, then restores it.
    /// </summary>
    public IEnumerator ShakeText(float duration) {
	    float shakeAmount = 0.1f;
	    float decreaseFactor = 1;
		while (duration > 0)
		{
			scoreText.transform.position = originalPosition + UnityEngine.Random.insideUnitSphere * shakeAmount;
            duration -= Time.deltaTime * decreaseFactor;
			yield return null;
        }
        scoreText.transform.position = originalPosition;
    }

	/// <summary>
	/// Setting the flag keeps WaitForCalibration from calibrating again.
	/// </summary>
	public void Calibrate()
	{
		_firstCalibrationDone = true;
		recenter.Recenter(false);
		onCalibrate.Invoke();
	}

	public float GetTextScale(Sport sport) {
		
		SportScoreTextScale textScale = null;
		for(int i = 0; i < scoreTextScaleBySport.Count && textScale == null ; ++i) {
			if(scoreTextScaleBySport[i].sport == sport) {
				textScale = scoreTextScaleBySport[i];
			}
		}

		if(textScale == null) {
			return 1f;
		} else {
			return textScale.textScale;
		}
	}
}
