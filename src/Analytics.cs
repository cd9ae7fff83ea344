/*
 * Sends level progression and design events to GameAnalytics, and a completed-level event to
 * Flurry. Each event is tagged with the current level padded to four digits. Started must run
 * before Completed for LevelTime to measure the level.
 */
using System.Collections;
using FlurrySDK;
using GameAnalyticsSDK;
using UnityEngine;

public class Analytics : MonoBehaviour
{
	/// <summary>
	/// Level 7 becomes "0007".
	/// </summary>
	static string level => Game.level.ToString("D4");
	
	private void Awake()
	{
		GameAnalytics.Initialize();
		new Flurry.Builder().WithCrashReporting(true).WithLogEnabled(true).WithMessaging(false)
			.WithLogLevel(Flurry.LogLevel.VERBOSE).Build(FlurryApiKey);
	}

	private const string FlurryApiKey = "YOUR_FLURRY_API_KEY";
	
	private static float _levelStartTime;

	public static void Started()
	{
		_levelStartTime = Time.time;
		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, level);
		Debug.Log("START " + level);
	}

	public static void Completed(int scores)
	{
		Flurry.LogEvent("Level " + level);
		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, level, scores);
		// Reports the seconds since the last call to Started.
		Event("LevelTime", Time.time - _levelStartTime);
		Debug.Log("COMPLETE " + level);
	}

	public static void Failed(int scores)
	{
		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, level, scores);
		Debug.Log("FAIL " + level);
	}

	public static void Event(string message)
	{
		// On level 12, "Ad:Rewarded:Open" is sent as "Ad:Rewarded:Open:0012".
		GameAnalytics.NewDesignEvent(message + ":" + level);
	}

	public static void Event(string message, float value)
	{
		GameAnalytics.NewDesignEvent(message + ":" + level, value);
	}

	/// <summary>
	/// A coroutine that sends at the end of the frame. It adds an error event only when errorMsg is
	/// not null.
	/// </summary>
	public static IEnumerator Ad(string message, string errorMsg = null)
	{
		yield return new WaitForEndOfFrame();
		Event(message);
		if (errorMsg != null) GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, errorMsg);
	}
}
