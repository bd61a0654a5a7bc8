/*
 * Places and stretches a bolt between two points whenever either endpoint is set, and switches it
 * off 0.15 s after each enable. SetUpPosition centres it at the midpoint raised 70 units. It turns
 * the bolt about Y to follow the horizontal direction and sets its length from the horizontal
 * distance.
 */
using System;
using UnityEngine;

public class LightBolt : MonoBehaviour
{
    [SerializeField]
    private Vector3 startPosition;

    [SerializeField]
    private Vector3 endPosition;

    [HideInInspector]
    public Vector3 StartPosition
    {
        get
        {
            return startPosition;
        }
        set
        {
            startPosition = value;
            SetUpPosition();
        }
    }

    [HideInInspector]
    public Vector3 EndPosition
    {
        get
        {
            return endPosition;
        }
        set
        {
            endPosition = value;
            SetUpPosition();
        }
    }

    private void SetUpPosition()
    {
        Vector3 position = startPosition / 2f + endPosition / 2f;
        Vector3 vector = endPosition - startPosition;
        // Height difference is dropped, so both the rotation and the length use only X and Z.
        vector = new Vector3(vector.x, 0f, vector.z);
        Vector2 normalized = new Vector2(vector.normalized.x, vector.normalized.z);
        normalized.Normalize();
        // Converts the acos of the Z component from radians to degrees, giving 0 to 180. A
        // negative X flips the sign to cover the full circle; for example, direction (1, 0, 0)
        // gives 90.
        float num = Mathf.Acos(normalized.y) * 57.29578f;
        if (normalized.x < 0f)
        {
            num = 0f - num;
        }
        base.transform.rotation = Quaternion.Euler(new Vector3(270f, num, 0f));
        // Width is fixed at 15 and length is one tenth of the distance, so points 100 apart give a
        // Y scale of 10.
        base.transform.localScale = new Vector3(15f, vector.magnitude / 10f, 1f);
        base.transform.position = position + new Vector3(0f, 70f, 0f);
    }

    private void OnEnable()
    {
        Invoke("DisableThisGameObject", 0.15f);
    }

    private void DisableThisGameObject()
    {
        base.gameObject.SetActive(false);
    }
}
