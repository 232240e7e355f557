// Stand-in for Unity's scene loading (UnityEngine.SceneManagement): a load (Single mode) drops the last scene's objects and tells the listeners.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single
	}

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>
		/// Unity finishes this load in the next frame, but this stub loads at once.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			GameObject.all.RemoveAll(gameObject => !gameObject.dontDestroyOnLoad);
			sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
		}
	}
}
