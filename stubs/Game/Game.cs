// Stand-in for the game SBG's own types that the plug-in reads: its players and its voice chat HUD.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerId
{
	// The player's Steam id
	public ulong Guid;
	public string PlayerName;
}

public class PlayerInfo
{
	public PlayerId PlayerId { get; set; }

	public string PlayerName => PlayerId.PlayerName;
}

public static class GameManager
{
	public static PlayerInfo LocalPlayerInfo { get; set; }
	public static List<PlayerInfo> RemotePlayers { get; set; } = new List<PlayerInfo>();
}

// Shows one indicator per player in voice chat, the local player's first, each the player's avatar
public class VoiceChatIndicatorsHud : MonoBehaviour
{
	private readonly List<RawImage> instances = new List<RawImage>();

	private void Update()
	{
		int players = (GameManager.LocalPlayerInfo == null ? 0 : 1) + GameManager.RemotePlayers.Count;
		while (instances.Count < players)
		{
			var avatar = new GameObject("PlayerAvatar");
			avatar.transform.SetParent(transform, false);
			instances.Add(avatar.AddComponent<RawImage>());
		}
	}
}
