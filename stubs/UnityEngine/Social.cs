// Stand-in for the Unity engine's Social API and its SocialPlatforms interfaces: the local user stays signed out, achievements load empty and reports fail.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadAchievements(Action<IAchievement[]> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	internal sealed class SignedOutUser : ILocalUser
	{
		/// <summary>
		/// Sign-in fails at once, calling back false before returning, whereas Unity's local user
		/// authenticates through the platform and calls back later.
		/// </summary>
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }
		public string userName { get { return "Lerpz"; } }
		public string id { get { return "0"; } }
		public bool isFriend { get { return false; } }
	}

	internal sealed class LocalPlatform : ISocialPlatform
	{
		readonly SignedOutUser user = new SignedOutUser();
		public ILocalUser localUser { get { return user; } }
		public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static ISocialPlatform platform = new LocalPlatform();

		public static ISocialPlatform Active { get { return platform; } set { platform = value ?? new LocalPlatform(); } }
		public static ILocalUser localUser { get { return platform.localUser; } }
		public static void LoadAchievements(Action<IAchievement[]> callback) { platform.LoadAchievements(callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { platform.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { platform.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { platform.ShowLeaderboardUI(); }
	}
}
