/*
 * Sets the NGUI draw depth of every widget under this object, inactive ones included, from the
 * position of the widget's material in listMaterials. The work runs once, in the LateUpdate after
 * startNow is ticked in the inspector, and startNow then clears itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AdjustZdepthNgui : MonoBehaviour
{
	public int startRange = 0;
	public int jumpStep = 10;
	public Material[] listMaterials;
	public bool startNow=false;

	void LateUpdate ()
	{
		if (startNow)
		{
			Utils.Log("Start set Zdepth");
			SetZDepth();
			startNow = false;
		}
	}

	public void SetZDepth()
	{
		bool shouldLog;

		UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);

		foreach (UIWidget widget in widgets)
		{
			shouldLog = true;
			for (int i = 0; i < listMaterials.Length; i++)
			{
				if (widget.material == listMaterials[i])
				{
					// Example: with startRange 0 and jumpStep 10, a widget using the material at
					// index 2 gets depth 30. If a material appears in the list twice, the later
					// index wins.
					widget.depth = startRange + jumpStep * (i + 1);

					shouldLog = false;
				}
			}

			if (shouldLog)
			{
				Utils.Log("widget " + widget.name + " does not match any material in list", widget.gameObject);
			}
		}
	}
}
