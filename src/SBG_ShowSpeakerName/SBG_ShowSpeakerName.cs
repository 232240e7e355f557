/*
 * Component attached to each created name label, storing its text component and player id.
 */
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SBG_ShowSpeakerName.SBG_ShowSpeakerName
{
	public sealed class SpeakerNameBinding : MonoBehaviour
	{
		public ulong SteamId64;
		public TMP_Text NameLabel;
	}
}
