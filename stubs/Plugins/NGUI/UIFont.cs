// Replacement for NGUI's UIFont: a font reference that labels name; a reference font points at its replacement.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public UIFont replacement;
}
