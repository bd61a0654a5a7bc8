/*
 * Lays out a window's top bar at start to fit its background sprite. It expects children named
 * BackgroundTop and Background, and under BackgroundTop the children TopLeft, TopRight and
 * TopMiddle. The bar is moved to the top edge of the background's world bounds, the corners are
 * set 16 units in from each side, and the middle strip is resized to fill the gap.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeTopBar : MonoBehaviour
{
	void Start()
	{
		Transform topBarRef = transform.Find("BackgroundTop");
		Transform backgroundRef = transform.Find("Background");

		Transform topLeftCorner = topBarRef.Find("TopLeft");
		Transform topRightCorner = topBarRef.Find("TopRight");
		UITexture topMiddle = topBarRef.Find("TopMiddle").GetComponent<UITexture>();

		topBarRef.position = new Vector3(0, NGUIMath.CalculateAbsoluteWidgetBounds(backgroundRef).max.y,0);
		// The world-space move puts the bar on the background's top edge. The local-space offset
		// then drops it by 25.5 units, the same amount the corners are lowered below.
		topBarRef.localPosition = new Vector3(0, topBarRef.localPosition.y - 25.5f,0);
		topLeftCorner.position = new Vector3(NGUIMath.CalculateAbsoluteWidgetBounds(backgroundRef).min.x + 16, NGUIMath.CalculateAbsoluteWidgetBounds(backgroundRef).max.y - 25.5f, 0);
		topRightCorner.position = new Vector3(NGUIMath.CalculateAbsoluteWidgetBounds(backgroundRef).max.x - 16, NGUIMath.CalculateAbsoluteWidgetBounds(backgroundRef).max.y - 25.5f, 0);
		// After the world placement, only the corners' local y is overwritten, so they keep their
		// x inset and z.
		topLeftCorner.localPosition = new Vector3(topLeftCorner.localPosition.x, 0.51f, topLeftCorner.localPosition.z);
		topRightCorner.localPosition = new Vector3(topRightCorner.localPosition.x, 0.51f, topRightCorner.localPosition.z);
		// The 62 units left out are the space the two corners take. Example: a background 300 wide
		// gives a middle strip 238 wide.
		topMiddle.width = backgroundRef.GetComponent<UISprite>().width - 62;
		// The texture repeats once every 40 units, so a 238-wide strip tiles it 5.95 times across.
		topMiddle.uvRect = new Rect(0, 0, topMiddle.width / 40f, 1);
	}
}
