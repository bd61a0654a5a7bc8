// Stand-in for the Unity engine's Input and Touch: mouse, touches and keys fed by the host or a test through EngineHost.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed class Input
	{
		internal static Vector3 s_MousePosition;
		internal static bool[] s_Held = new bool[3];
		internal static bool[] s_Down = new bool[3];
		internal static bool[] s_Up = new bool[3];
		internal static Touch[] s_Touches = new Touch[0];
		internal static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static bool GetMouseButton(int button) { return s_Held[button]; }
		public static bool GetMouseButtonDown(int button) { return s_Down[button]; }
		public static bool GetMouseButtonUp(int button) { return s_Up[button]; }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool multiTouchEnabled { get; set; }
		public static bool touchSupported { get { return true; } }
		public static bool mousePresent { get { return false; } }
		public static bool anyKey { get { return s_KeysDown.Count > 0 || s_Held[0] || s_Held[1] || s_Held[2]; } }
		public static bool anyKeyDown { get { return s_KeysDown.Count > 0 || s_Down[0] || s_Down[1] || s_Down[2]; } }
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static string inputString { get { return ""; } }

		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
		/// <summary>
		/// Reads the same set as GetKeyDown, which EndFrame empties, so a held key reads true only
		/// on the frame it went down; Unity's GetKey stays true while the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return s_KeysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_KeysUp.Contains(key); }
		/// <summary>
		/// Always 0 for any name; Unity reads the axis from its input settings and throws for an
		/// axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }

		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++) { s_Down[i] = false; s_Up[i] = false; }
			s_Touches = new Touch[0];
			s_KeysUp = s_KeysDown;
			s_KeysDown = new HashSet<KeyCode>();
		}

		internal static void Reset()
		{
			s_MousePosition = Vector3.zero;
			s_Held = new bool[3];
			s_Down = new bool[3];
			s_Up = new bool[3];
			s_Touches = new Touch[0];
			s_KeysDown = new HashSet<KeyCode>();
			s_KeysUp = new HashSet<KeyCode>();
			multiTouchEnabled = false;
		}
	}
}
