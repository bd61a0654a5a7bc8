/*
 * Tracks the VisibleCheck helpers spawned for UI objects. Add and AddComic spawn a pooled helper,
 * size it from a UIWidget's local size and place it at that widget's position. They record it as a
 * BaseVisibleCheck keyed by the helper's instance id. Remove takes an entry out of the list and
 * destroys the given transform at the end of the frame; VisibleCheck.OnDestroy calls the id
 * overload. ShowAll and StopShowAll toggle forceVisible on every tracked helper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Pairs a spawned helper object with its VisibleCheck and caches the object's instance id for
/// lookups.
/// </summary>
public class BaseVisibleCheck
{ 
    public BaseVisibleCheck(GameObject obj, VisibleCheck aV)
    {
        this.obj = obj;
        id = obj.GetInstanceID();
        visibleCheck = aV;
    }

    public int id;
    public GameObject obj;
    public VisibleCheck visibleCheck;
}

public class VisibleManager : MonoBehaviour
{

    public static VisibleManager _Instance;

    public static VisibleManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                // Created on first access as a new GameObject carrying the component, with its
                // list set up here.
                _Instance = new GameObject("VisibleManager", new Type[] { typeof(VisibleManager) }).GetComponent<VisibleManager>();
                _Instance.listObjs = new List<BaseVisibleCheck>();
            }
            return _Instance;
        }
    }

    Transform child;
    Transform objTransform;

    VisibleCheck visibleCheckObj;
    VisibleCheckComic visibleCheckObjComic;

    public List<BaseVisibleCheck> listObjs;

    /// <summary>
    /// Scratch size reused by the Add methods.
    /// </summary>
    Vector2 v2 = Vector3.zero;

    public void ShowAll()
    {
        for (int i = 0; i < listObjs.Count; i++)
        {
            listObjs[i].visibleCheck.forceVisible = true;
            listObjs[i].visibleCheck.Show();
        }
    }

    public void StopShowAll()
    {
        for (int i = 0; i < listObjs.Count; i++)
        {
            // Clears the flag only; helpers already shown stay shown.
            listObjs[i].visibleCheck.forceVisible = false;
        }
    }

    public void AddComic(Transform parent, GameObject baseObject, GameObject objectWillBeHide, string strValue, int textWidth, int textHeight, Color color, bool shouldDestroy = true)
    {
        // baseObject needs a UIWidget, because its local size becomes the helper's scale.
        v2 = baseObject.GetComponent<UIWidget>().localSize;

        child = MyPoolManager.Spawn("VisibleCheckComic");
        child.parent = parent;
        child.localScale = new Vector3(v2.x, v2.y, 1);
        child.position = baseObject.transform.position;

        visibleCheckObjComic = child.GetComponent<VisibleCheckComic>();

        visibleCheckObjComic.InitComic(this, objectWillBeHide, strValue, textWidth, textHeight, color);
        listObjs.Add(new BaseVisibleCheck(child.gameObject, visibleCheckObjComic));
    }

    public void Add(Transform parent, GameObject baseObject, GameObject objectWillBeHide, bool isNGUI = false, bool isComic = false, bool shouldDestroy = true)
    {
        v2 = baseObject.GetComponent<UIWidget>().localSize;

        child = MyPoolManager.Spawn("VisibleCheck");
        child.parent = parent;
      
        if (isComic)
        {
            // The scale divisor is 2.5 for comic, 2 for NGUI and 1 otherwise. A 200 by 100 widget
            // gives 80 by 40, 100 by 50 or 200 by 100.
            child.localScale = new Vector3(v2.x / 2.5f, v2.y / 2.5f, 1);
        }
        else
        {
            if (isNGUI)
            {
                child.localScale = new Vector3(v2.x / 2, v2.y / 2, 1);
            }
            else
            {
                child.localScale = new Vector3(v2.x, v2.y, 1);
            }
        }
       
        child.position = baseObject.transform.position;
        
        visibleCheckObj = child.GetComponent<VisibleCheck>();
        visibleCheckObj.Init(this, objectWillBeHide);
        listObjs.Add(new BaseVisibleCheck(child.gameObject, visibleCheckObj));
    }

    public void Remove(Transform trans)
    {
        int max = listObjs.Count;
        int foundIndex = -1;
        if (trans != null)
        {
            // trans needs a child named VisibleCheck, whose id selects the entry. trans itself is
            // what gets destroyed.
            int id = trans.Find("VisibleCheck").gameObject.GetInstanceID();

            for (int i = 0; i < max; i++)
            {
                if (listObjs[i].id == id)
                {
                    foundIndex = i;
                    break;
                }
            }

            if (foundIndex != -1)
            {
                // Only the first matching entry is removed, and nothing is destroyed when no entry
                // matches.
                listObjs.RemoveAt(foundIndex);
                StartCoroutine(Despawn(trans));
            }
        }
    }

    public void Remove(int id, Transform trans)
    {
        int max = listObjs.Count;
        int foundIndex = -1;
        for (int i = 0; i < max; i++)
        {
            if (listObjs[i].id == id)
            {
                foundIndex = i;
                break;
            }
        }

        if (foundIndex != -1)
        {
            listObjs.RemoveAt(foundIndex);
            StartCoroutine(Despawn(trans));
        }
    }

    IEnumerator Despawn(Transform trans)
    {
        // Destruction waits for the end of the frame and is skipped if the object is already gone.
        yield return new WaitForEndOfFrame();

        if (trans != null)
        {
            DestroyImmediate(trans.gameObject);
        }
    }
}
