// Stand-in for the Unity engine's core (UnityEngine): plain objects, components and frames, only the members that the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool dontDestroyOnLoad;

		public string name { get; set; }

		/// <summary>
		/// Sets the flag only on the object given, so a component passed here is still dropped with
		/// its GameObject at a scene load, while Unity keeps the component's whole GameObject.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			target.dontDestroyOnLoad = true;
		}
	}

	public sealed class GameObject : Object
	{
		// Every live object of the loaded scenes
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		public Transform transform { get; }

		/// <summary>
		/// Runs Awake even on an inactive object and never calls OnEnable, unlike Unity, which
		/// delays Awake until activation and follows it with OnEnable.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			var component = (T)Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			components.Add(component);
			// As Unity does, a new behaviour wakes at once
			typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public static GameObject Find(string name)
		{
			return all.FirstOrDefault(gameObject => gameObject.active && gameObject.name == name);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T>()
		{
			return gameObject.components.OfType<T>().FirstOrDefault();
		}
	}

	public class Transform : Component
	{
		private readonly List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }

		// A direct child by name
		public Transform Find(string name)
		{
			return children.Find(child => child.gameObject.name == name);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			this.parent?.children.Remove(this);
			this.parent = parent;
			parent?.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
	}

	public class MonoBehaviour : Component
	{
		// The stand-in's own: runs one frame, calling Update on each behaviour of each active object, as Unity does
		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			foreach (var gameObject in GameObject.all.Where(gameObject => gameObject.active).ToList())
			{
				foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
				{
					behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
				}
			}
		}
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return GameObject.all.SelectMany(gameObject => gameObject.components).OfType<T>().ToArray();
		}
	}
}
