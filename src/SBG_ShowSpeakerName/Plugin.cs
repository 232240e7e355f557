using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using SBG_ShowSpeakerName.Patches;

namespace SBG_ShowSpeakerName
{
	/// <summary>
	/// The same id string is used for the Harmony instance in Awake.
	/// </summary>
	[BepInPlugin("com.dalsarel.showspeakernames", "ShowSpeakerName", "1.0.0")]
	public class ShowSpeakerNamePlugin : BaseUnityPlugin
	{
		// Static logger accessible from anywhere
		public static ManualLogSource Log;

		// Store Harmony instance for deferred patching
		private static HarmonyLib.Harmony harmonyInstance;
		/// <summary>
		/// Copied from VoiceChatPatches.patched; false makes OnSceneLoaded retry the patch.
		/// </summary>
		private static bool patchesAttempted = false;

		/// <summary>
		/// Log must be assigned before ApplyPatches runs, because the patches log through the
		/// static field.
		/// </summary>
		private void Awake()
		{
			// Plugin startup logic
			Logger.LogInfo("[ShowSpeakerName] Plugin loaded and initialised.");

			// Set the static Log reference
			ShowSpeakerNamePlugin.Log = Logger;

			Log.LogInfo("[ShowSpeakerName] Static Log initialized.");

			// Apply Harmony patches
			try
			{
				// Create Harmony instance and store it
				harmonyInstance = new HarmonyLib.Harmony("com.dalsarel.showspeakernames");

				// Apply manual patches that might be harder to auto-detect
				VoiceChatPatches.ApplyPatches(harmonyInstance);
				// Copied so that a failed first attempt is retried on scene load.
				patchesAttempted = VoiceChatPatches.patched;
				
				// Patch all annotated methods in our plugin
				harmonyInstance.PatchAll();

				Log.LogInfo("[ShowSpeakerName] Harmony patches applied successfully.");
			}
			catch (Exception e)
			{
				Log.LogError($"[ShowSpeakerName] Error applying Harmony patches: {e}");
				Log.LogError($"[ShowSpeakerName] Stack trace: {e.StackTrace}");
			}

			// Add a scene loaded listener to create our handler
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		// This gets called when a scene is loaded
		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			Log.LogInfo($"[ShowSpeakerName] Scene '{scene.name}' loaded (mode: {mode}).");

			try 
			{
				// Check if we need to apply Harmony patches on scene load
				if (!patchesAttempted && harmonyInstance != null)
				{
					// This repeats on every scene load until patched becomes true.
					Log.LogInfo("[ShowSpeakerName] Retrying VoiceChatPatches on scene load...");
					VoiceChatPatches.ApplyPatches(harmonyInstance);
					patchesAttempted = VoiceChatPatches.patched;
				}
				
				// Create handler but don't attach to specific type - use a stand-alone GameObject instead
				if (GameObject.Find("ShowsSpeakerNameHandler") == null) 
				{
					// Found by this name in the check above; because it survives scene loads,
					// later loads skip creating it.
					Log.LogInfo("[ShowSpeakerName] Creating ShowsSpeakerNameHandler GameObject.");
					var handler = new GameObject("ShowsSpeakerNameHandler");
					handler.AddComponent<ShowSpeakerNameHandler>();
					
					// Prevent destruction when loading new scenes
					GameObject.DontDestroyOnLoad(handler);
					Log.LogInfo("[ShowSpeakerName] ShowsSpeakerNameHandler created and marked DontDestroyOnLoad.");
				}
				else 
				{
					Log.LogInfo("[ShowSpeakerName] ShowsSpeakerNameHandler already exists.");
				}
			}
			catch (Exception e)
			{
				Log.LogError($"[ShowSpeakerName] Error in OnSceneLoaded: {e}");
			}
		}
	}

	// Stand-alone component to watch for avatar changes
	public class ShowSpeakerNameHandler : MonoBehaviour
	{
		// Track avatars we've already processed
		private readonly List<GameObject> processedAvatars = new();
		
		// Scanned at specific intervals instead of every frame
		private float scanInterval = 0.5f;
		private float timeSinceLastScan = 0f;
		
		/// <summary>
		/// Adds frame time and scans once it reaches 0.5 s, which is about every 30 frames at 60
		/// fps. Resetting to zero drops the overshoot.
		/// </summary>
		void Update()
		{
			// Periodic scanning for avatar changes (not on every frame)
			timeSinceLastScan += Time.deltaTime;
			if (timeSinceLastScan >= scanInterval)
			{
				timeSinceLastScan = 0f;
				ScanForAvatars();
			}
		}
		
		private void ScanForAvatars()
		{
			try
			{
				// Look for all UI images that appear to be player avatars
				IEnumerable<GameObject> avatarCandidates = FindAvatarCandidates();
				int newAvatarsFound = 0;
				
				foreach (var avatar in avatarCandidates)
				{
					// Unity's null check also skips objects that have been destroyed.
					if (avatar == null) continue;
					
					// Skip already processed avatars
					if (processedAvatars.Contains(avatar)) continue;
					
					// Mark as processed
					processedAvatars.Add(avatar);
					newAvatarsFound++;
				}
			}
			catch (Exception e)
			{
				ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Exception in ScanForAvatars: {e}");
			}
		}
		
		/// <summary>
		/// FindObjectsOfTypeAll also returns inactive objects and ones not in a scene. Results are
		/// yielded lazily as the caller iterates.
		/// </summary>
		private IEnumerable<GameObject> FindAvatarCandidates()
		{
			// Look for all RawImages (typically used to display avatars)
			foreach (var rawImage in Resources.FindObjectsOfTypeAll<RawImage>())
			{
				if (rawImage == null || rawImage.gameObject == null) continue;
				
				// Lowercased so the match ignores case; the keywords in IsLikelyAvatarElement must
				// stay lowercase.
				var name = rawImage.gameObject.name.ToLowerInvariant();
				
				// Check if this appears to be a player avatar
				if (IsLikelyAvatarElement(name))
				{
					yield return rawImage.gameObject;
				}
			}
			
			// Also look for Images that may display avatars
			foreach (var image in Resources.FindObjectsOfTypeAll<Image>())
			{
				if (image == null || image.gameObject == null) continue;
				
				var name = image.gameObject.name.ToLowerInvariant();
				
				// Check if this appears to be a player avatar
				if (IsLikelyAvatarElement(name))
				{
					yield return image.gameObject;
				}
			}
		}
		
		/// <summary>
		/// Substring match, so a name such as "playerlist" counts because it contains "player".
		/// </summary>
		private bool IsLikelyAvatarElement(string elementName)
		{
			return elementName.Contains("avatar") || 
				   elementName.Contains("profile") || 
				   elementName.Contains("speaker") || 
				   elementName.Contains("voice") ||
				   elementName.Contains("steam") ||
				   elementName.Contains("portrait") ||
				   elementName.Contains("player");
		}
	}
}
