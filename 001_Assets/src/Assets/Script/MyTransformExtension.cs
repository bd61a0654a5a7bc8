using UnityEngine;

using System.Text;

public static class MyTransformExtension
{

    private static Vector2 _TempVector2 = Vector2.zero;
    private static Vector3 _TempVector3 = Vector3.zero;

    #region Get

    /// <summary>
    /// 로컬 포지션 Vector2를 얻는다
    /// </summary>
    /// <param name="transform"></param>
    /// <returns></returns>
    public static Vector2 GetLocalPositionVector2(this Transform transform)
    {
        _TempVector2.x = transform.localPosition.x;
        _TempVector2.y = transform.localPosition.y;
        return _TempVector2;
    }

    /// <summary>
    /// 포지션 Vector2를 얻는다
    /// </summary>
    /// <param name="transform"></param>
    /// <returns></returns>
    public static Vector2 GetPositionVector2(this Transform transform)
    {
        _TempVector2.x = transform.position.x;
        _TempVector2.y = transform.position.y;
        return _TempVector2;
    }

    // Extra Z axis rotation
    public static void LookAt2D(this Transform transform, Transform target, Vector2 forward)
    {
        float forwardDiffAngle = GetForwardDiffPoint(forward);
        Vector3 normalized = target.position - transform.position;
        float clacAngle = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(clacAngle - forwardDiffAngle, Vector3.forward);
    }

    private static float GetForwardDiffPoint(Vector2 forward) {
        if (forward.Equals(Vector2.up)) {
            return 90f;
        }
        else if(forward.Equals(Vector2.right)) {
            return 0f;
        }

        return 0f;
    }

    #endregion
    #region Set
    /// <summary>
    /// 로컬 포지션을 설정한다
    /// </summary>
    /// <param name="transform"></param>
    public static void SetLocalPosition(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = x;
        _TempVector3.y = y;
        _TempVector3.z = z;

        transform.localPosition = _TempVector3;
    }

    public static void SetParent(this Transform transform, Transform parent) {
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// 로컬 x 포지션을 설정한다.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void SetLocalPositionX(this Transform transform, float x)
    {
        SetLocalPosition(transform, x, transform.localPosition.y, transform.localPosition.z);
    }
    /// <summary>
    /// 로컬 y 포지션을 설정한다.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="y"></param>
    public static void SetLocalPositionY(this Transform transform, float y)
    {
        SetLocalPosition(transform, transform.localPosition.x, y, transform.localPosition.z);
    }
    /// <summary>
    /// 로컬 z 포지션을 설정한다.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="z"></param>
    public static void SetLocalPositionZ(this Transform transform, float z)
    {
        SetLocalPosition(transform, transform.localPosition.x, transform.localPosition.y, z);
    }

    /// <summary>
    /// 현재 로컬 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void AddLocalPosition(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = transform.localPosition.x + x;
        _TempVector3.y = transform.localPosition.y + y;
        _TempVector3.z = transform.localPosition.z + z;
        transform.localPosition = _TempVector3;
    }

    /// <summary>
    /// 현재 로컬 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void AddLocalPositionX(this Transform transform, float x)
    {
        AddLocalPosition(transform, x, 0, 0);
    }

    /// <summary>
    /// 현재 로컬 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="y"></param>
    public static void AddLocalPositionY(this Transform transform, float y)
    {
        AddLocalPosition(transform, 0, y, 0);
    }

    /// <summary>
    /// 현재 로컬 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="z"></param>
    public static void AddLocalPositionZ(this Transform transform, float z)
    {
        AddLocalPosition(transform, 0, 0, z);
    }


    /// <summary>
    /// 포지션을 설정한다
    /// </summary>
    /// <param name="transform"></param>
    public static void SetPosition(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = x;
        _TempVector3.y = y;
        _TempVector3.z = z;

        transform.position = _TempVector3;
    }

    /// <summary>
    /// x 포지션을 설정한다.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void SetPositionX(this Transform transform, float x)
    {
        SetPosition(transform, x, transform.position.y, transform.position.z);
    }
    /// <summary>
    /// y 포지션을 설정한다.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="y"></param>
    public static void SetPositionY(this Transform transform, float y)
    {
        SetPosition(transform, transform.position.x, y, transform.position.z);
    }
    /// <summary>
    /// z 포지션을 설정한다.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="z"></param>
    public static void SetPositionZ(this Transform transform, float z)
    {
        SetPosition(transform, transform.position.x, transform.position.y, z);
    }

    /// <summary>
    /// 현재 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void AddPosition(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = transform.position.x + x;
        _TempVector3.y = transform.position.y + y;
        _TempVector3.z = transform.position.z + z;
        transform.position = _TempVector3;
    }

    /// <summary>
    /// 현재 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void AddPositionX(this Transform transform, float x)
    {
        AddPosition(transform, x, 0, 0);
    }

    /// <summary>
    /// 현재 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="y"></param>
    public static void AddPositionY(this Transform transform, float y)
    {
        AddPosition(transform, 0, y, 0);
    }

    /// <summary>
    /// 현재 포지션에 값을 추가한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="z"></param>
    public static void AddPositionZ(this Transform transform, float z)
    {
        AddPosition(transform, 0, 0, z);
    }

    /// <summary>
    /// 로컬 회전을 설정한다. 
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    public static void SetLocalRotation(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = x;
        _TempVector3.y = y;
        _TempVector3.z = z;
        transform.localEulerAngles = _TempVector3;
    }

    /// <summary>
    /// 로컬 x축 회전을 설정한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="x"></param>
    public static void SetLocalRotationX(this Transform transform, float x)
    {
        SetLocalRotation(transform, x, transform.localEulerAngles.y, transform.localEulerAngles.z);
    }
    /// <summary>
    /// 로컬 y축 회전을 설정한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="y"></param>
    public static void SetLocalRotationY(this Transform transform, float y)
    {
        SetLocalRotation(transform, transform.localEulerAngles.x, y, transform.localEulerAngles.z);
    }
    /// <summary>
    /// 로컬 z축 회전을 설정한다
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="z"></param>
    public static void SetLocalRotationZ(this Transform transform, float z)
    {
        SetLocalRotation(transform, transform.localEulerAngles.x, transform.localEulerAngles.y, z);
    }


    /// <summary>
    /// 로컬 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="x">추가할 회전 변화량 x</param>
    /// <param name="y">추가할 회전 변화량 y</param>
    /// <param name="z">추가할 회전 변화량 z</param>
    public static void AddLocalRotation(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = transform.localEulerAngles.x + x;
        _TempVector3.y = transform.localEulerAngles.y + y;
        _TempVector3.z = transform.localEulerAngles.z + z;
        transform.localEulerAngles = _TempVector3;
    }

    /// <summary>
    /// 로컬 x축 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="x">추가할 회전 변화량 x</param>
    public static void AddLocalRotationX(this Transform transform, float x)
    {
        AddLocalRotation(transform, x, 0, 0);
    }

    /// <summary>
    /// 로컬 y축 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="y">추가할 회전 변화량 y</param>
    public static void AddLocalRotationY(this Transform transform, float y)
    {
        AddLocalRotation(transform, 0, y, 0);
    }

    /// <summary>
    /// 로컬 z축 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="z">추가할 회전 변화량 z</param>
    public static void AddLocalRotationZ(this Transform transform, float z)
    {
        AddLocalRotation(transform, 0, 0, z);
    }
    /// <summary>
    /// 회전을 설정한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    public static void SetRotation(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = x;
        _TempVector3.y = y;
        _TempVector3.z = z;
        transform.eulerAngles = _TempVector3;
    }

    /// <summary>
    /// x축 회전을 설정한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="x">새로 지정할 x축 회전값</param>
    public static void SetRotationX(this Transform transform, float x)
    {
        SetRotation(transform, x, transform.eulerAngles.y, transform.eulerAngles.z);
    }

    /// <summary>
    /// y축 회전을 설정한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="y">새로 지정할 y축 회전값</param>
    public static void SetRotationY(this Transform transform, float y)
    {
        SetRotation(transform, transform.eulerAngles.x, y, transform.eulerAngles.z);
    }

    /// <summary>
    /// z축 회전을 설정한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="z">새로 지정할 z축 회전값</param>
    public static void SetRotationZ(this Transform transform, float z)
    {
        SetRotation(transform, transform.eulerAngles.x, transform.eulerAngles.y, z);
    }

    /// <summary>
    /// 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="x">추가할 회전 변화량 x</param>
    /// <param name="y">추가할 회전 변화량 y</param>
    /// <param name="z">추가할 회전 변화량 z</param>
    public static void AddRotation(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = transform.eulerAngles.x + x;
        _TempVector3.y = transform.eulerAngles.y + y;
        _TempVector3.z = transform.eulerAngles.z + z;
        transform.eulerAngles = _TempVector3;
    }

    /// <summary>
    /// x축 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="x">추가할 x축 회전 변화량</param>
    public static void AddRotationX(this Transform transform, float x)
    {
        AddRotation(transform, x, 0, 0);
    }

    /// <summary>
    /// y축 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="y">추가할 y축 회전 변화량</param>
    public static void AddRotationY(this Transform transform, float y)
    {
        AddRotation(transform, 0, y, 0);
    }

    /// <summary>
    /// z축 회전에 변화량을 추가한다.
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="z">추가할 z축 회전 변화량</param>
    public static void AddRotationZ(this Transform transform, float z)
    {
        AddRotation(transform, 0, 0, z);
    }

    /// <summary>
    /// 로컬 스케일을 설정한다
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    public static void SetLocalScale(this Transform transform, float x, float y, float z)
    {
        _TempVector3.x = x;
        _TempVector3.y = y;
        _TempVector3.z = z;

        transform.localScale = _TempVector3;
    }

    /// <summary>
    /// x축 로컬 스케일을 설정한다
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="x">새로 지정할 x축 스케일 값</param>
    public static void SetLocalScaleX(this Transform transform, float x)
    {
        SetLocalScale(transform, x, transform.localScale.y, transform.localScale.z);
    }

    /// <summary>
    /// y축 로컬 스케일을 설정한다
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="y">새로 지정할 y축 스케일 값</param>
    public static void SetLocalScaleY(this Transform transform, float y)
    {
        SetLocalScale(transform, transform.localScale.x, y, transform.localScale.z);
    }

    /// <summary>
    /// z축 로컬 스케일을 설정한다
    /// </summary>
    /// <param name="transform">변경할 transform</param>
    /// <param name="z">새로 지정할 z축 스케일 값</param>
    public static void SetLocalScaleZ(this Transform transform, float z)
    {
        SetLocalScale(transform, transform.localScale.x, transform.localScale.y, z);
    }
    #endregion
    public static void Clear(this StringBuilder value) {
        value.Length = 0;
        value.Capacity = 0;
    }
}
