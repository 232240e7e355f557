// The host's part, as BepInEx and the game do it in SBG: loads the plug-in, sets the players (the first named is the local player), runs the HUD and prints each speaker's label.
using System;
using System.Runtime.CompilerServices;
using SBG_ShowSpeakerName;
using SBG_ShowSpeakerName.SBG_ShowSpeakerName;
using UnityEngine;
using UnityEngine.SceneManagement;

// BepInEx loads the plug-in at start-up, before anything of the game is touched
var manager = new GameObject("BepInEx_Manager");
// Kept so that the Single scene load below, which drops every object not kept, leaves the plug-in
// in place.
GameObject.DontDestroyOnLoad(manager);
manager.AddComponent<ShowSpeakerNamePlugin>();
RunGame(args);

// The game's part: .NET loads the game's assembly only when this first runs
[MethodImpl(MethodImplOptions.NoInlining)]
static void RunGame(string[] names)
{
	// The first name becomes the local player; with no names there is none, and the tests show
	// that then no label is made.
	for (int i = 0; i < names.Length; i++)
	{
		// Ids count up from the base in name order, so the names a, b, c get 76561198000000001,
		// 76561198000000002 and 76561198000000003.
		var player = new PlayerInfo { PlayerId = new PlayerId { Guid = 76561198000000001UL + (ulong)i, PlayerName = names[i] } };
		if (i == 0)
		{
			GameManager.LocalPlayerInfo = player;
		}
		else
		{
			GameManager.RemotePlayers.Add(player);
		}
	}
	SceneManager.LoadScene("Course", LoadSceneMode.Single);
	// Made after the load, since a Single load would drop it.
	new GameObject("VoiceChatIndicatorsHud").AddComponent<VoiceChatIndicatorsHud>();
	for (int frame = 0; frame < 3; frame++)
	{
		MonoBehaviour.RunFrame(0.25f);
	}
	foreach (var binding in Resources.FindObjectsOfTypeAll<SpeakerNameBinding>())
	{
		Console.WriteLine($"{binding.SteamId64}: {binding.NameLabel.text}");
	}
}
