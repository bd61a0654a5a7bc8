/*
 * Extends VisibleCheck for comic text. Showing the target also takes a label from HUDTextManager,
 * attaches it under the target's Text child and sets the stored string. Hiding hands that label
 * back to HUDTextManager. A label stays in use until Hide returns it.
 */
using UnityEngine;

public class VisibleCheckComic : VisibleCheck
{
    string strValue;
    UILabel label;
    GameObject labelObj;
    private int textWidth;
    private int textHeight;
    private Color color;

    public VisibleCheckComic() {}

    /// <summary>
    /// Takes a color and has no default height, so it is a separate overload and not an override of
    /// the base InitComic. baseObject must have a child named Text.
    /// </summary>
    public virtual void InitComic(VisibleManager visibleManager, GameObject baseObject, string strValue, int textWidth, int textHeight, Color color)
    {
        isDespawned = false;
        this.baseObject = baseObject;
        this.visibleManager = visibleManager;
        this.strValue = strValue;
        this.textWidth = textWidth;
        this.textHeight = textHeight;
        this.color = color;

        labelObj = baseObject.transform.Find("Text").gameObject;

        isVisible = false;
    }

    UILabel LabelText
    {
        get 
        {
            if (label == null)
            {
                label = HUDTextManager.Instance.Get(textWidth, textHeight, color);
            }
            // Color, font size (40 for Arabic, 50 otherwise), depth and shrink overflow are
            // reapplied on every access, including to a reused label.
            label.color = color;
            if (Localization.instance.currentLanguage == "Arab")
            {
                label.fontSize = 40;
            }
            else
            {
                label.fontSize = 50;
            }

            label.depth = 5;
            label.overflowMethod = UILabel.Overflow.ShrinkContent;
            return label;
        }
    }

    public override void Show()
    {
        NGUITools.SetActive(baseObject, true);
        GameObject obj = NGUITools.AddChildNoInstantiate(labelObj, LabelText.gameObject, false);
        UILabel temp = obj.GetComponent<UILabel>();
        temp.text = strValue;
    }

    public override void Hide()
    {
        if (label != null)
        {
            HUDTextManager.Instance.Add(label);
            // Cleared so the next Show takes a fresh label.
            label = null;
        }

        NGUITools.SetActive(baseObject, false);
    }
}
