/*
 * Routes app analytics calls through a static facade to an AnalyticComponentBase backend.
 * Initialize must run first. It creates the instance that the logging methods check, and it
 * subscribes to DataContainer's setting-change event so the backend's active state follows the
 * user's enableAnalytic setting. Every call to the backend is null-conditional, so while no
 * backend is set the calls do nothing.
 */
using PanoramaVideoDemo;
using UnityEngine;

namespace PanoramaVideoDemo.Analytics
{
	/// <summary>
	/// Base for analytics backends. Every member is a virtual no-op, so a subclass overrides only
	/// what it supports.
	/// </summary>
	public abstract class AnalyticComponentBase
	{
		public virtual void SetId(params string[] newIdArray) { }
		public virtual void LogEvent(string category, string action, string label, long value) { }
		public virtual void LogScreen(string newSceneName) { }
		public virtual void SetAnalyticActive(bool shouldActive) { }
	}
	public class AppAnalytic
	{
		static AnalyticComponentBase analyticInstance;
		public static AppAnalytic instance { get; private set; }
		public static void Initialize() {
			instance = new AppAnalytic();
			// Each call to Initialize adds another subscription to the setting-change event.
			DataContainer.instance.OnSettingChangedEvent += OnSettingChanged;
			analyticInstance = null;
		}

		static void OnSettingChanged() {
			analyticInstance?.SetAnalyticActive(DataContainer.instance.userSettingData.enableAnalytic);
		}

		public static void SetAnalyticId(string newId) {
			if(analyticInstance == null)
				return;
			analyticInstance?.SetId(newId);
			// Reapplies the current enable setting after the id is set.
			OnSettingChanged();
		}

		public static void LogMediaInteractive(string miType, string miAction, string miName = "", long extraValue = 0) {
			if(instance == null)
				return;
			// For example, LogMediaInteractive("Video", "Play", "intro") logs category
			// "MediaInteractive", action "Play Video", label "intro" and value 0.
			LogEvent("MediaInteractive", miAction + " " + miType, miName, extraValue);
		}

		public static void LogScene(string mediaSceneName) {
			if(instance == null)
				return;
			analyticInstance?.LogScreen(mediaSceneName);
		}

		public static void LogEvent(string category, string action, string label, long value = 0) {
			if(instance == null)
				return;
			analyticInstance?.LogEvent(category, action, label, value);
		}

	}
}
