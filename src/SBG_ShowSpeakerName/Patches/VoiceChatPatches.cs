using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SBG_ShowSpeakerName;
using SBG_ShowSpeakerName.SBG_ShowSpeakerName;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SBG_ShowSpeakerName.Patches
{
	// This class contains patches for the voice chat detection in VoiceChatIndicatorsHud
	public static class VoiceChatPatches
	{
		// Track whether patches have been applied
		internal static bool patched = false;
		
		// Apply the patches
		public static void ApplyPatches(HarmonyLib.Harmony harmony)
		{
			// Guards against adding the postfix a second time when this is called again from the
			// scene-load retry.
			if (patched) return;

			try
			{
				ShowSpeakerNamePlugin.Log.LogInfo("[ShowSpeakerName] Applying VoiceChatIndicatorsHud patches...");
				
				// Find VoiceChatIndicatorsHud type using reflection lookup across all assemblies
				var voiceChatIndicatorsHudType = FindTypeInLoadedAssemblies("VoiceChatIndicatorsHud");
				
				// Returning with patched still false makes OnSceneLoaded call this again on the
				// next scene load.
				if (voiceChatIndicatorsHudType == null)
				{
					ShowSpeakerNamePlugin.Log.LogError("[ShowSpeakerName] Could not find VoiceChatIndicatorsHud type in any loaded assembly. Will retry on scene load.");
					// Don't mark patched as false here so we'll retry on scene load
					return;
				}
				
				ShowSpeakerNamePlugin.Log.LogInfo($"[ShowSpeakerName] Found VoiceChatIndicatorsHud in assembly: {voiceChatIndicatorsHudType.Assembly.GetName().Name}");
				
				// Find Update method
				var updateMethod = voiceChatIndicatorsHudType.GetMethod("Update", 
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					
				// This exit also leaves patched false, so the lookup is retried on each later
				// scene load.
				if (updateMethod == null)
				{
					ShowSpeakerNamePlugin.Log.LogError("[ShowSpeakerName] Could not find Update method in VoiceChatIndicatorsHud");
					return;
				}
				
				// Patch the Update method with our postfix
				var updatePostfix = new HarmonyMethod(typeof(VoiceChatUpdatePatch).GetMethod("Postfix"));
				// The postfix runs after each call of the original Update, so the labels are
				// refreshed every frame the HUD updates.
				harmony.Patch(updateMethod, postfix: updatePostfix);
				
				ShowSpeakerNamePlugin.Log.LogInfo("[ShowSpeakerName] VoiceChatIndicatorsHud.Update() patch applied successfully");
				
				// Set last so that any failure above, including an exception from Patch, leaves a
				// retry possible.
				patched = true;
			}
			catch (Exception ex)
			{
				ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Exception applying patches: {ex}");
				ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Stack trace: {ex.StackTrace}");
			}
		}
		
		// Try to get player name by inspecting props/fields
		private static string GetPlayerDisplayName(object playerInfo)
		{
			// Null input returns null, not the "Unknown" fallback used below.
			if (playerInfo == null) return null;
			
			try 
			{
				Type type = playerInfo.GetType();
				PlayerInfo player = playerInfo as PlayerInfo;
				ShowSpeakerNamePlugin.Log.LogInfo($"[ShowSpeakerName] playerInfo: {player.PlayerId.Guid}");
				// Try common property names for player names
				string[] possibleNamePropertyNames = { "DisplayName", "PlayerName", "Name", "Nickname" };
				
				// Earlier names take priority and the first non-blank value wins; IgnoreCase also
				// matches names like "displayName".
				foreach (string propName in possibleNamePropertyNames)
				{
					PropertyInfo prop = type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (prop != null)
					{
						string name = prop.GetValue(playerInfo) as string;
						if (!string.IsNullOrWhiteSpace(name))
						{
							ShowSpeakerNamePlugin.Log.LogInfo($"[ShowSpeakerName] Found player name '{name}' via property {propName}");
							return name;
						}
					}
				}
				
				// Check for nested name properties (e.g., PlayerId.Name)
				PropertyInfo playerIdProp = type.GetProperty("PlayerId", BindingFlags.Public | BindingFlags.Instance);
				// Only reached when none of the direct properties gave a non-blank name.
				if (playerIdProp != null)
				{
					object playerId = playerIdProp.GetValue(playerInfo);
					if (playerId != null)
					{
						Type idType = playerId.GetType();
						PropertyInfo nameProp = idType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
						if (nameProp != null)
						{
							string name = nameProp.GetValue(playerId) as string;
							if (!string.IsNullOrWhiteSpace(name))
							{
								ShowSpeakerNamePlugin.Log.LogInfo($"[ShowSpeakerName] Found player name '{name}' via PlayerId.Name");
								return name;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Exception getting player name: {ex}");
			}
			
			// Also reached after an exception, so callers get "Unknown" rather than null for any
			// non-null input.
			return "Unknown"; // Default if we couldn't find a name
		}
		
		// Function to update player name label on an avatar indicator
		private static void UpdatePlayerNameLabel(object indicatorObject, object playerInfo)
		{
			if (indicatorObject == null || string.IsNullOrWhiteSpace(playerInfo.ToString())) return;
			
			try
			{
				// Get the GameObject
				Type indicatorType = indicatorObject.GetType();
				PropertyInfo gameObjectProp = indicatorType.GetProperty("gameObject", BindingFlags.Public | BindingFlags.Instance);
				
				// Falls back to MonoBehaviour.gameObject; if the value is not a GameObject the
				// cast gives null and we return below.
				if (gameObjectProp == null)
				{
					// Try to get from Unity object
					gameObjectProp = typeof(MonoBehaviour).GetProperty("gameObject", BindingFlags.Public | BindingFlags.Instance);
				}
				
				GameObject indicatorGO = gameObjectProp?.GetValue(indicatorObject) as GameObject;
				
				if (indicatorGO == null) return;
				
				// look for existing label
				Transform nameLabelTransform = indicatorGO.transform.Find("PlayerNameLabel");
				
				PlayerInfo player = playerInfo as PlayerInfo;
				TextMeshProUGUI tmpro;
				// Create or update the text component
				if (nameLabelTransform == null)
				{
					// Create new game object for the name label
					GameObject nameLabelGO = new GameObject("PlayerNameLabel");
					nameLabelTransform = nameLabelGO.transform;
					// Passing false keeps local values, so the position below is relative to the
					// indicator.
					nameLabelTransform.SetParent(indicatorGO.transform, false);
					
					// Set up RectTransform
					RectTransform rectTransform = nameLabelGO.AddComponent<RectTransform>();
					// The anchor defaults to the centre, so the 225-wide label spans x -252.5 to
					// -27.5. With right alignment, names end 27.5 units left of the indicator's
					// centre.
					rectTransform.anchoredPosition = new Vector2(-140f, 0f);
					rectTransform.sizeDelta = new Vector2(225f, 32f);
					
					// Add TextMeshPro component
					tmpro = nameLabelGO.AddComponent<TextMeshProUGUI>();
					tmpro.fontSize = 24;
					// Names wider than 225 units are cut off with an ellipsis.
					tmpro.overflowMode = TextOverflowModes.Ellipsis;
					tmpro.alignment = TextAlignmentOptions.Right;
					tmpro.color = Color.white;
					
					// Add a component to track this steamID - critical for proper mapping
					var binding = nameLabelGO.AddComponent<SpeakerNameBinding>();
					binding.NameLabel = tmpro;
					binding.SteamId64 = player.PlayerId.Guid;
					
					ShowSpeakerNamePlugin.Log.LogInfo($"[ShowSpeakerName] Created player name label for {indicatorGO.name}");
				}
				else
				{
					// Update existing component
					tmpro = nameLabelTransform.GetComponent<TextMeshProUGUI>();
					// The label object exists without a text component, so it is rebuilt with the
					// same style and binding.
					if (tmpro == null) 
					{
						tmpro = nameLabelTransform.gameObject.AddComponent<TextMeshProUGUI>();
						tmpro.fontSize = 24;
						tmpro.overflowMode = TextOverflowModes.Ellipsis;
						tmpro.alignment = TextAlignmentOptions.Right;
						tmpro.color = Color.white;
						
						// Add tracking component if missing
						var binding = nameLabelTransform.gameObject.AddComponent<SpeakerNameBinding>();
						binding.NameLabel = tmpro;
						binding.SteamId64 = player.PlayerId.Guid;
					}
				}
				
				// Update text and visibility
				var displayName = GetPlayerDisplayName(playerInfo);
				// Rewritten on every postfix call, so a name change shows on the next HUD Update.
				tmpro.text = displayName;
				nameLabelTransform.gameObject.SetActive(true);
				
				ShowSpeakerNamePlugin.Log.LogInfo($"[ShowSpeakerName] Updated player name label: '{player.PlayerId.PlayerName}'");
			}
			catch (Exception ex)
			{
				ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Exception updating player name label: {ex}");
			}
		}

		// Search method that tries all assemblies
		private static Type FindTypeInLoadedAssemblies(string typeName)
		{
			try
			{
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					// Passing false returns null instead of throwing. The name must be
					// namespace-qualified, and the first matching assembly in load order wins.
					var type = assembly.GetType(typeName, false);
					if (type != null)
					{
						return type;
					}
				}
			}
			catch (Exception ex)
			{
				ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Error searching for type {typeName}: {ex}");
			}

			return null;
		}
		
		// Postfix for VoiceChatIndicatorsHud.Update method
		public static class VoiceChatUpdatePatch
		{
			/// <summary>
			/// Harmony injects the patched object through the __instance parameter name. It is
			/// typed object because the HUD type is only known at runtime.
			/// </summary>
			public static void Postfix(object __instance)
			{
				try
				{
					// we use reflection to get the instances field
					var instancesField = __instance.GetType().GetField("instances", BindingFlags.NonPublic | BindingFlags.Instance);
					
					if (instancesField == null)
					{
						ShowSpeakerNamePlugin.Log.LogError("[ShowSpeakerName] Could not find 'instances' field");
						return;
					}
					
					// Get the actual list of instances
					var instances = (IList)instancesField.GetValue(__instance);
					
					if (instances == null || instances.Count == 0) return;

					// This scans every loaded assembly on each frame the postfix runs.
					var gameManagerType = FindTypeInLoadedAssemblies("GameManager");
					
					if (gameManagerType == null)
					{
						ShowSpeakerNamePlugin.Log.LogError("[ShowSpeakerName] Could not find GameManager type");
						return;
					}
					
					// Get local player info
					var localPlayerInfoProp = gameManagerType.GetProperty("LocalPlayerInfo", BindingFlags.Public | BindingFlags.Static);
					var remotePlayersProp = gameManagerType.GetProperty("RemotePlayers", BindingFlags.Public | BindingFlags.Static);
					
					if (localPlayerInfoProp == null || remotePlayersProp == null)
					{
						ShowSpeakerNamePlugin.Log.LogError("[ShowSpeakerName] Could not find GameManager properties");
						return;
					}
					
					// Get player info objects
					var localPlayerInfo = localPlayerInfoProp.GetValue(null);
					var remotePlayers = (IList)remotePlayersProp.GetValue(null);
					
					// Without a local player, nothing is updated, remote players included.
					if (localPlayerInfo == null) return;
					
					// Update the local player's indicator (first instance)
					if (instances.Count > 0)
					{
						// Indicators are matched to players by position: instances[0] is the local
						// player and instances[i+1] is remotePlayers[i].
						var localIndicator = instances[0];
						UpdatePlayerNameLabel(localIndicator, localPlayerInfo);
					}
					
					// Update remote players' indicators
					if (remotePlayers != null)
					{
						// Stops at the shorter list. For example, 3 remote players and 3 instances
						// label only remotePlayers[0] and [1], on instances[1] and [2].
						for (int i = 0; i < remotePlayers.Count && i+1 < instances.Count; i++)
						{
							var remotePlayerInfo = remotePlayers[i];
							var remoteIndicator = instances[i+1];
							UpdatePlayerNameLabel(remoteIndicator, remotePlayerInfo);
						}
					}
				}
				catch (Exception ex)
				{
					ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Exception in VoiceChatUpdatePatch.Postfix: {ex}");
					ShowSpeakerNamePlugin.Log.LogError($"[ShowSpeakerName] Stack trace: {ex.StackTrace}");
				}
			}
		}
	}
}
