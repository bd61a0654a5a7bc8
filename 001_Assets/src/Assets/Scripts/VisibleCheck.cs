/*
 * Shows or hides a target object from Unity's visibility callbacks for this object's renderer.
 * When destroyed, it unregisters itself from its VisibleManager. Becoming visible shows the
 * target. Becoming invisible does not hide it: the target is hidden when this component is
 * disabled, and if forceVisible is set an inactive target is shown again.
 */
using System.Collections;
using UnityEngine;

public class VisibleCheck : MonoBehaviour
{
    public GameObject baseObject;
    public VisibleManager visibleManager;
    public bool forceVisible;
    protected bool isDespawned;
    protected bool isVisible;    

    public virtual void Init(VisibleManager visibleManager, GameObject baseObject)
    {
        isDespawned = false;
        this.baseObject = baseObject;
        this.visibleManager = visibleManager;
        isVisible = false;
    }

    public virtual void InitComic(VisibleManager visibleManager, GameObject baseObject, string strValue, int textWidth, int textHeight = 100)
    {

    }

    protected virtual IEnumerator CheckVisible()
    {
        yield return new WaitForEndOfFrame();
    }

    public virtual void Show()
    {
        NGUITools.SetActive(baseObject, true);
    }

    public virtual void Hide()
    {
        NGUITools.SetActive(baseObject, false);
    }

    protected virtual void OnBecameInvisible()
    {
        // Acts only when forceVisible is set and the target is inactive; otherwise the target
        // stays as it is.
        if (forceVisible && !baseObject.activeSelf)
        {
            Show();
        }
    }

    protected virtual void OnBecameVisible()
    {
        isVisible = true;
        Show();
    }

    protected virtual void OnEnable()
    {
        StartCoroutine("CheckVisible");        
    }

    protected virtual void OnDisable()
    {
        StopCoroutine("CheckVisible");
        if (baseObject != null)
        {
            Hide();
        }
        isVisible = false;
    }

    protected virtual void OnDestroy()
    {
        // isDespawned makes the removal from the manager happen once per Init.
        if (visibleManager != null && !isDespawned)
        {
            visibleManager.Remove(gameObject.GetInstanceID(), transform);
            isDespawned = true;
        }
    }
}
