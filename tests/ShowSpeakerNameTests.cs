using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using SBG_ShowSpeakerName;
using SBG_ShowSpeakerName.SBG_ShowSpeakerName;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SBG_ShowSpeakerName.Tests
{
	// One class, so that the tests share one engine and one plug-in in turn, as in the game
	public class ShowSpeakerNameTests
	{
		/// <summary>
		/// Taken once in the static constructor, so the result does not depend on which test runs
		/// first.
		/// </summary>
		private static readonly bool gameLoadedAtWake;

		// BepInEx loads the plug-in before anything of the game is touched
		static ShowSpeakerNameTests()
		{
			var manager = new GameObject("BepInEx_Manager");
			GameObject.DontDestroyOnLoad(manager);
			manager.AddComponent<ShowSpeakerNamePlugin>();
			// True if an assembly named Game was already loaded right after the plug-in woke.
			gameLoadedAtWake = AppDomain.CurrentDomain.GetAssemblies().Any(assembly => assembly.GetName().Name == "Game");
		}

		// Sets the local and remote players, loads a scene and runs the HUD for a frame
		private static void RunHud(PlayerInfo localPlayer, params string[] remoteNames)
		{
			GameManager.LocalPlayerInfo = localPlayer;
			// Remote ids run 2, 3, … in the order given, so with a local player of id 1 the labels
			// read 1, 2, 3.
			GameManager.RemotePlayers = remoteNames.Select((name, i) => Player(name, 2UL + (ulong)i)).ToList();
			// The load drops the HUD and labels of an earlier test before the new HUD is made.
			SceneManager.LoadScene("Course", LoadSceneMode.Single);
			new GameObject("VoiceChatIndicatorsHud").AddComponent<VoiceChatIndicatorsHud>();
			MonoBehaviour.RunFrame(0.1f);
		}

		private static PlayerInfo Player(string name, ulong steamId)
		{
			return new PlayerInfo { PlayerId = new PlayerId { Guid = steamId, PlayerName = name } };
		}

		private static string[] Labels()
		{
			// One entry per binding, as id then label text, in the order the bindings' objects
			// were created.
			return Resources.FindObjectsOfTypeAll<SpeakerNameBinding>().Select(binding => $"{binding.SteamId64} {binding.NameLabel.text}").ToArray();
		}

		[Fact]
		public void SceneLoadAppliesTheHudPatchMissedAtWake()
		{
			Assert.False(gameLoadedAtWake);
			RunHud(null);
			var update = typeof(VoiceChatIndicatorsHud).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
			// Exactly one postfix on the HUD's private Update, though the plug-in woke before the
			// game's assembly was loaded.
			Assert.Single(Harmony.GetPatchInfo(update).Postfixes);
		}

		[Fact]
		public void HudFrameLabelsEachSpeakerWithNameAndSteamId()
		{
			RunHud(Player("Alice", 1UL), "Bob", "Carol");
			// A second frame must not add labels, so three speakers still give exactly three
			// labels.
			MonoBehaviour.RunFrame(0.1f);

			var avatars = Resources.FindObjectsOfTypeAll<RawImage>();
			var bindings = Resources.FindObjectsOfTypeAll<SpeakerNameBinding>();
			Assert.Equal(new[] { "1 Alice", "2 Bob", "3 Carol" }, Labels());
			// Each label sits directly under the avatar image at the same position in the lists.
			Assert.Equal(avatars.Select(avatar => avatar.transform), bindings.Select(binding => binding.transform.parent));
			Assert.All(bindings, binding =>
			{
				Assert.Equal("PlayerNameLabel", binding.gameObject.name);
				Assert.NotNull(binding.GetComponent<RectTransform>());
				Assert.Same(binding.GetComponent<TMPro.TextMeshProUGUI>(), binding.NameLabel);
			});
		}

		[Fact]
		public void BlankNameShowsUnknown()
		{
			// Bob's name here is a single space, so player 2 shows Unknown while Alice keeps her
			// name.
			RunHud(Player("Alice", 1UL), " ");
			Assert.Equal(new[] { "1 Alice", "2 Unknown" }, Labels());
		}

		[Fact]
		public void NoLocalPlayerLabelsNothing()
		{
			RunHud(null, "Bob");
			// The HUD still makes one avatar for Bob, yet no label is made without a local player.
			Assert.Single(Resources.FindObjectsOfTypeAll<RawImage>());
			Assert.Empty(Labels());
		}

		[Fact]
		public void SceneLoadsKeepOneHandler()
		{
			SceneManager.LoadScene("Course", LoadSceneMode.Single);
			// Taken after one load, so the second load must keep this same object rather than make
			// a new one.
			var handler = GameObject.Find("ShowsSpeakerNameHandler");
			SceneManager.LoadScene("Menu", LoadSceneMode.Single);

			Assert.Same(handler, GameObject.Find("ShowsSpeakerNameHandler"));
			Assert.Single(Resources.FindObjectsOfTypeAll<ShowSpeakerNameHandler>());
		}

		[Fact]
		public void HandlerRecordsAvatarImagesOnceEveryHalfSecond()
		{
			SceneManager.LoadScene("Course", LoadSceneMode.Single);
			var handler = GameObject.Find("ShowsSpeakerNameHandler").transform.GetComponent<ShowSpeakerNameHandler>();
			// The handler's private list, read by reflection; it persists across tests, so the
			// checks below count only this test's objects.
			var processed = (List<GameObject>)typeof(ShowSpeakerNameHandler).GetField("processedAvatars", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(handler);
			// A half-second frame scans at once and starts the interval anew
			MonoBehaviour.RunFrame(0.5f);
			var steamAvatar = new GameObject("SteamAvatar");
			steamAvatar.AddComponent<RawImage>();
			var portrait = new GameObject("PlayerPortrait");
			portrait.AddComponent<Image>();
			new GameObject("Background").AddComponent<Image>();
			new GameObject("Logo").AddComponent<RawImage>();

			// 0.25 s since the last scan is below the half second, so the new images are not yet
			// recorded.
			MonoBehaviour.RunFrame(0.25f);
			Assert.DoesNotContain(steamAvatar, processed);
			MonoBehaviour.RunFrame(0.25f);
			// The second 0.25 s completes the interval and scans; the 0.5 s after it scans again,
			// and the counts of one show that a rescan adds no duplicate.
			MonoBehaviour.RunFrame(0.5f);
			Assert.Equal(1, processed.Count(avatar => avatar == steamAvatar));
			Assert.Equal(1, processed.Count(avatar => avatar == portrait));
			// Images on objects named Background and Logo are passed over, whatever their image
			// type.
			Assert.DoesNotContain(processed, avatar => avatar.name == "Background" || avatar.name == "Logo");
		}
	}
}
