using UnityEngine;
using TMPro;
using UnityEngine.UI;
using RSG;
using GameAnalyticsSDK;

/// <summary>
/// Overlay for stuff to see within unity player.
/// </summary>
public class DebugOverlay : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so the static Log, LogError and Show calls do nothing until an overlay has
	/// woken, and they act on the most recent one to wake.
	/// </summary>
	private static DebugOverlay _instance;
	public TMP_Text debugLabel;
	public Button openButton;
	public GameObject debugContainer;

	private PromiseTimer _promiseTimer;
	private int _numOfClicks;
	private bool _startedTimer;

	private static int _verbosityLevel = 1;

	/// <summary>
	/// Set the amount of messages being sent to the DebugOverlay. Larger verbosity level = more messages. 1 = default.
	/// </summary>
	/// <param name="verbosityLevel">Verbosity level.</param>
	public static void SetVerbosityLevel(int verbosityLevel)
	{
		_verbosityLevel = verbosityLevel;
	}

	/// <summary>
	/// Logs a message to the DebugOverlay's debug TMP text component.
	/// </summary>
	/// <param name="str">String.</param>
	/// <param name="logToDebugLog">If set to <c>true</c> log to debug log as well.</param>
	/// <param name="verbosityLevel">The verbosity level of this. Default=1.0.</param>
	public static void Log(string str, bool logToDebugLog = true, int verbosityLevel=1)
	{
		// A message shows only when its level is at or below the current level; with both at the
		// default of 1, every plain Log call shows.
		if(_instance == null 
		   || verbosityLevel > _verbosityLevel)
		{
			return;
		}

		// The newest line goes on top, as in "(12.34) text". Only ClearText ever shortens the
		// label.
		_instance.debugLabel.text = "(" + Time.realtimeSinceStartup.ToString("f2") + ") " + str + "\n" + _instance.debugLabel.text;
		if(logToDebugLog)
		{
			Wellador.Debug.Log("DebugOverlay: " + str);
		}
	}

	/// <summary>
	/// Logs an error message to the Debug Overlay's debug TMP text component
	/// </summary>
	public static void LogError(string str, bool logToDebugLog = true)
	{
		if(_instance == null)
		{
			return;
		}

		_instance.debugLabel.text = "(" + Time.realtimeSinceStartup.ToString("f2") + ") ERROR: " + str + "\n" + _instance.debugLabel.text;
		if(logToDebugLog)
		{
            Wellador.Debug.LogError("DebugOverlay: " + str);
            // The analytics error event is sent only when logToDebugLog is true.
            GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, str);
		}
    }

	/// <summary>
	/// Show the DebugOverlay
	/// </summary>
	public static void Show()
	{
		if(_instance==null)
		{
			return;
		}

		_instance.debugContainer.SetActive(true);
	}

	void Awake()
	{
		_instance = this;

		string[] fieldsToCheck = {"debugLabel", "openButton", "debugContainer"};
		Wellador.MiscUtils.AssertIfNullFields(this, fieldsToCheck);

		DontDestroyOnLoad(this);

		_promiseTimer = new PromiseTimer();

		openButton.onClick.AddListener(OnClickedOpenButton);
		debugContainer.SetActive(false);

		ClearText();
	}

	void Update()
	{
		if(_promiseTimer!=null)
		{
			_promiseTimer.Update(Time.deltaTime);
		}
	}

	public void OnClickedOpenButton()
	{
		// Three clicks within one timer window open the overlay. The window runs on scaled
		// Time.deltaTime through Update, so it does not end while timeScale is 0.
		_numOfClicks++;
		Wellador.Debug.Log("Clicked debug overlay open button.");

		if(_numOfClicks >= 3)
		{
			Wellador.Debug.Log("Opening DebugOverlay");
			Show();
		}

		// Only one timer runs at a time. Later clicks do not extend it, and when it ends the click
		// count starts again from zero.
		if(!_startedTimer)
		{
			Wellador.Debug.Log("Timer started.");

			_startedTimer = true;
			_promiseTimer.WaitFor(3.0f).Then(()=>
			{
				Wellador.Debug.Log("Timer ended.");
				_startedTimer = false;
				_numOfClicks = 0;
			});
		}
	}

	public void CloseDebugOverlay()
	{
		debugContainer.SetActive(false);
	}

	public void ClearText()
	{
		debugLabel.text = string.Empty;
        // The label is not left empty, because this adds one "Cleared." line, including on the
        // first call from Awake.
        Log("Cleared.");
	}
}
