// Stand-in for Unity's UI and TextMeshPro (UnityEngine.UI, TMPro): images and text as plain components that draw nothing.
namespace UnityEngine.UI
{
	public class RawImage : MonoBehaviour
	{
	}

	public class Image : MonoBehaviour
	{
	}
}

namespace TMPro
{
	using UnityEngine;

	public enum TextOverflowModes
	{
		Ellipsis
	}

	public enum TextAlignmentOptions
	{
		Right
	}

	public class TMP_Text : MonoBehaviour
	{
		public string text { get; set; }
		public float fontSize { get; set; }
		public TextOverflowModes overflowMode { get; set; }
		public TextAlignmentOptions alignment { get; set; }
		public Color color { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
