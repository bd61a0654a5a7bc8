/*
 * Drives an orthographic top-down camera from touch input. One finger pans with flick momentum,
 * two fingers pan and pinch-zoom, and a spring pulls pan and zoom back inside their limits after
 * release. The camera's world x and z live in the fields x and y, while z holds the orthographic
 * size used as zoom, so vectors are packed as (x, z, y) and MoveCamera reads only their first and
 * third parts. Init must run first to fix the map bounds and zoom range, and DoUpdate then
 * advances the camera by elapsed seconds using the current touches. FollowObject and ImpulseTo
 * hand the camera to LeanTween tweens and set useTarget, which suspends DoUpdate until
 * OnCompleteFollowObject copies the tweened state back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class GameCamera : MonoBehaviour
{
    public HUDRoot hudRoot = null;

    /// <summary>
    /// Its orthographicSize is the zoom, and CameraToWorld reads it to turn pixel lengths into
    /// world lengths.
    /// </summary>
    Camera camera = null;
    /// <summary>
    /// Every size setter below writes the same orthographicSize to this camera as to the main one.
    /// </summary>
    Camera hudTextCamera = null;      // Mitigating some text not able to scale down far enough bug :(
    Camera screenShotCamera = null;
    
    Transform cameraTransform = null;
    /// <summary>
    /// Set by FollowObject; DoUpdate copies its x and z only while isFollowingTarget is set.
    /// </summary>
    Transform followTarget = null;
    
    /// <summary>
    /// Touches that currently own the camera; after the assignment block in DoUpdate, activeTouch2
    /// is non-null only when activeTouch1 is.
    /// </summary>
    UniTouch activeTouch1 = null;
    UniTouch activeTouch2 = null;
    /// <summary>
    /// Scales a touch's average velocity into world velocity for flick coasting; it is recomputed
    /// as z * DRAG_SPEED / minZ, e.g. DRAG_SPEED 450/1280 ≈ 0.35 and z = 2 * minZ gives 0.70, so
    /// flicks carry further when zoomed out.
    /// </summary>
    float oneFingerDragSpeed = 0;
    /// <summary>
    /// Holds 0 while two fingers are down and 10000 with none, and counts up with one; one-finger
    /// drag waits for 0.1 s so lifting one finger of a pinch does not jerk the view.
    /// </summary>
    float secondsSinceMultiTouch = 0;
    
    /// <summary>
    /// Spring targets for Accelerate(float) while useTarget is set; passing each as both bounds
    /// pulls that axis straight to it.
    /// </summary>
    float targetX = 0;
    float targetY = 0;
    float targetZ = 0;
    bool useTarget = false;
    /// <summary>
    /// Set by FollowObject when lockCamera is true and cleared by StopFollowObject.
    /// </summary>
    bool isFollowingTarget = false;
    
    /// <summary>
    /// Map limits for the camera before half the visible area is taken off; Init widens the y range
    /// by 30 on each side.
    /// </summary>
    float minCameraX = 0;
    float minCameraY = 0;
    float maxCameraX = 0;    
    float maxCameraY = 0;
    
    /// <summary>
    /// Pan limits after half the visible area is taken off at the current size, plus the zoom
    /// range; DoUpdate, FollowObject and ImpulseTo rebuild the x and y limits, while minZ and maxZ
    /// are set only in Init.
    /// </summary>
    float minX = 0;
    float minY = 0;
    float minZ = 0;
    float maxX = 0;
    float maxY = 0;
    float maxZ = 0;
    
    /// <summary>
    /// x and y are the camera's world x and z; z is its orthographic size.
    /// </summary>
    float x = 0;
    float y = 0;
    float z = 0;
    
    /// <summary>
    /// Per-second rates of x, y and z, consumed by the Accelerate overloads.
    /// </summary>
    float vx = 0;
    float vy = 0;
    float vz = 0;
    
    private static float FRICTION = 5;
    private static float FRICTION_OUT_OF_BOUNDS = 20;
    private static float SPRING_CONSTANT = 180;
    private static float MIN_VELOCITY = 16;
    
    static float DEAD_DISTANCE = 3;
    static float DEAD_DISTANCE_SQUARED = DEAD_DISTANCE * DEAD_DISTANCE;
    
    /// <summary>
    /// Shared scratch vector; callers fill it and pass it to MoveCamera, which overwrites it, and
    /// that is harmless because a Vector3 argument arrives as a copy.
    /// </summary>
    Vector3 tmpVector3 = new Vector3();
    float DRAG_SPEED = 450;
    float MIN_OFFSET_Z = 25;                                // Limiting the amount of zoom when being minimum zoomed
    float ZOOM_SPEED = 8;                                   // Constant zoom speed
    float zoomSpeed = 0;                                    // Adjusting according to different zoomed scales

    float offsetMove = 5;                                   // If moved more than this then cancel popup button touches
    float MOVE_TIME = 1.0f;                                 // Time it takes to move. Does not apply when moving with two fingers
    static float MAX_Z_SPEED = 0;                       // Don't let z axis zoom go too fast
    
    Vector3 worldTouch1 = new Vector3();
    Vector3 worldTouch2 = new Vector3();
    Vector2 centerPointBetweenTwoFingerInWorld = new Vector2();
    Vector2 zoomDirection = new Vector2();
    Vector2 centerPointBetweenTwoFingerInScreen = new Vector2();
    /// <summary>
    /// Distance of the finger midpoint from the screen centre, over half the screen height; it is 0
    /// for a centred pinch, so such a pinch zooms in place.
    /// </summary>
    float zoomRatio = 0;
    /// <summary>
    /// Equals screenLength * maxZ / z and divides pinch travel, so the zoom step scales with the
    /// current size.
    /// </summary>
    float screenRatio = 0;
    float floorRatio = 0;
    /// <summary>
    /// Screen diagonal in pixels, e.g. 1024x768 gives 1280.
    /// </summary>
    float screenLength = 0;
    /// <summary>
    /// Shake state; shakeStartPosition is reset to (x, z, y) after each shaken frame, so the jitter
    /// centres on the camera's current state.
    /// </summary>
    bool isShaking = false;
    float shakeDuration = 0;
    float shakeTotalElapsedSeconds = 0;
    Vector3 shakeMagnitude = Vector3.zero;
    Vector3 shakeStartPosition = Vector3.zero;
    Vector3 previousShakeMagnitude = Vector3.zero;

    float screenShotCameraRatio;
    /// <summary>
    /// GetScreenShot overwrites these with the main camera's pixel size.
    /// </summary>
    static int screenShotWidth = 1024;
    static int screenShotHeight = 768;

    /// <summary>
    /// Largest screenshot size, scaled like maxZ but against the fixed 4:3 aspect.
    /// </summary>
    float maxZScreenshotCamera = 0;
    /// <summary>
    /// Full-size capture that GetScreenShot reuses across calls until DestroyScreenShot frees it.
    /// </summary>
    Texture2D screenShot;
    
    public void Init(HUDRoot hudRoot, Camera aCamera, float aMinX, float aMaxX, float aMinY, float aMaxY, float aMinZ, float aMaxZ, Camera aScreenShotCam = null)
    {
        // Map aspect from the max bounds, e.g. 1000 by 750 gives 1.333.
        floorRatio = aMaxX / aMaxY;
        screenShotCameraRatio = 1.3333334f;
        this.hudRoot = hudRoot;
        camera = aCamera;
        // Requires a child named "Camera" with a Camera component; Transform.Find returns null
        // otherwise, and the GetComponent call then throws.
        hudTextCamera = camera.transform.Find("Camera").GetComponent<Camera>();
        screenShotCamera = aScreenShotCam;
        
        // The screenshot camera is optional; when given it is set to 4:3 and deactivated, so it
        // draws only when GetScreenShot calls Render.
        if(screenShotCamera != null)
        {
            screenShotCamera.aspect = screenShotCameraRatio;
            screenShotCamera.gameObject.SetActive(false);
        }
        cameraTransform = aCamera.transform;
        
        // Values set according to village scale
        minCameraX = aMinX;
        minCameraY = aMinY - 30;
        maxCameraX = aMaxX;
        maxCameraY = aMaxY + 30;
        
        minX = minCameraX - CameraToWorld(Screen.width * 0.5f);
        maxX = maxCameraX + CameraToWorld(Screen.width * 0.5f);
        minY = minCameraY + CameraToWorld(Screen.height * 0.5f);
        maxY = maxCameraY - CameraToWorld(Screen.height * 0.5f);
        
        // Scales the zoom range by map aspect over screen aspect, e.g. floorRatio 1.333 on a 16:9
        // screen gives 0.75, so aMaxZ 400 becomes maxZ 300.
        minZ = aMinZ * (floorRatio / ((float)Screen.width / Screen.height));
        maxZ = aMaxZ * (floorRatio / ((float)Screen.width / Screen.height));
        
        // At the 4:3 screenshot aspect the factor is floorRatio / 1.333, so a 4:3 map keeps aMaxZ
        // unchanged.
        maxZScreenshotCamera = aMaxZ * (floorRatio / screenShotCameraRatio);
        
        screenLength = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
        // Turns DRAG_SPEED into a per-pixel-of-diagonal value in place, so each further call of
        // Init divides it again.
        DRAG_SPEED = DRAG_SPEED / screenLength;
        
        // Takes the camera's current world x and z as the starting pan state.
        x = cameraTransform.position.x;    
        y = cameraTransform.position.z;
        
        oneFingerDragSpeed = z * DRAG_SPEED / minZ;
        
        zoomSpeed = ZOOM_SPEED * (z / maxZ);
        tmpVector3.Set(x, z, y);
        MoveCamera(tmpVector3);
        CalculateScreenLength();
        
        // Set cam size according to current screen
        if(Director.Instance.IsGameScreen())
        {
            z = (minZ + maxZ)/2;
            ChangeCameraSize(z);
        }
        else
        {
            z = maxZ;
            ChangeCameraSize(z);
        }
    }
    
    public float MaxZ { get { return maxZ; } }
    public float MinZ { get { return minZ; } }
    /// <summary>
    /// Same midpoint that Init uses as the starting size on the game screen.
    /// </summary>
    public float MidZ { get { return (minZ + maxZ)/2; } }
    
    private void CalculateScreenLength()
    {
        // Must be recomputed whenever z changes; substituted into the pinch step, the step becomes
        // z * pixels * speed / screenLength, so equal finger travel moves the size further when
        // zoomed out.
        screenRatio = screenLength * (maxZ / z);
    }

    /// <summary>
    /// Swaps only the main camera; hudTextCamera stays the one found in Init.
    /// </summary>
    public void SetCameraToUse(Camera aCamera)
    {
        camera = aCamera;
        cameraTransform = aCamera.transform;
    }
    
    public virtual void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
    {
        // Input is ignored while updates are off, a popup is opening, a tween owns the camera or
        // an edit-mode drag is active; only a running shake gets past this check.
        if (Global.gameCameraShouldUpdate == false || Global.openingPopup == true || useTarget || Global.isDraggingInEditMode)
        {
            if(!isShaking)
            {
                return;
	        }
        }
        
        // While updates are off, the camera only jitters around shakeStartPosition and no touch is
        // read.
        if(isShaking && Global.gameCameraShouldUpdate == false)
        {
            shakeTotalElapsedSeconds += elapsedSeconds;

            if (shakeTotalElapsedSeconds > shakeDuration)
            {
                isShaking = false;
            }

            // Fraction of the shake still left, e.g. 0.25 s into a 0.5 s shake gives 0.5, so
            // offsets lie within half the magnitude.
            float falloffValue = 1 - Mathf.Clamp(shakeTotalElapsedSeconds / shakeDuration, 0, 1);
            previousShakeMagnitude = shakeStartPosition + randomDiminishingTarget(falloffValue);
            tmpVector3.Set(previousShakeMagnitude.x, previousShakeMagnitude.y, previousShakeMagnitude.z);
            shakeStartPosition.Set(x, z, y);
            
            MoveCamera(tmpVector3);
            
            return;
        }
        
        // While locked, the camera takes the target's x and z clamped to the current limits, and
        // it returns before the limits are rebuilt, so those set by FollowObject stay in force.
        if(isFollowingTarget)
        {
            if(followTarget!=null)
            {
                float aX = followTarget.position.x;
                float aY = followTarget.position.z;

                aX = Mathf.Clamp(aX, minX, maxX);
                aY = Mathf.Clamp(aY, minY, maxY);
            
                tmpVector3.Set(aX, cameraTransform.position.y, aY);
            
                MoveCamera(tmpVector3);
            }
            return ;
        }
        
        // Records that the camera was still moving when a touch took hold, so the tap-cancel check
        // below runs even if every velocity ends at zero.
        bool hadToForceZeroVelocity = false;
        if (useTarget)
        {
            if (numTouches > 0 || activeTouch1 != null || activeTouch2 != null)
            {
                useTarget = false;
            }
        }
        
        // With no touch held, the first one or two touches in the list take the camera.
        if (activeTouch1 == null && activeTouch2 == null)
        {
            Global.isZooming = false;
            if (numTouches > 1)
            {
                activeTouch1 = touches[0];
                activeTouch2 = touches[1];
                hadToForceZeroVelocity = (vx != 0 || vy != 0 || vz != 0);
            }
            else if (numTouches == 1)
            {
                activeTouch1 = touches[0];
                hadToForceZeroVelocity = (vx != 0 || vy != 0 || vz != 0);
            }
        }
        else if (activeTouch2 == null)
        {
            activeTouch1 = UniTouch.GetActiveTouch(touches, numTouches, activeTouch1);
            
            if (numTouches > 1)
            {
                if (activeTouch1 == null)
                {
                    activeTouch1 = touches[0];
                    activeTouch2 = touches[1];
                }
                else if (activeTouch1 == touches[0])
                {
                    activeTouch2 = touches[1];
                }
                else
                {
                    activeTouch2 = touches[0];
                }

                hadToForceZeroVelocity = (vx != 0 || vy != 0 || vz != 0);
            }
            else if (numTouches == 1 && activeTouch1 == null)
            {
                activeTouch1 = touches[0];
                hadToForceZeroVelocity = (vx != 0 || vy != 0 || vz != 0);
            }
        }
        else
        {
            Global.isZooming = true;
            activeTouch1 = UniTouch.GetActiveTouch(touches, numTouches, activeTouch1);
            activeTouch2 = UniTouch.GetActiveTouch(touches, numTouches, activeTouch2);
            
            if (activeTouch1 == null && activeTouch2 != null)
            {
                activeTouch1 = activeTouch2;
                activeTouch2 = null;
            }
        }

        if (activeTouch1 != null && activeTouch2 != null)
        {
            secondsSinceMultiTouch = 0;
        }
        else if (activeTouch1 == null && activeTouch2 == null)
        {
            secondsSinceMultiTouch = 10000;
        }
        else
        {
            secondsSinceMultiTouch = Mathf.Min(secondsSinceMultiTouch + elapsedSeconds, 10000);
        }
        
        if(activeTouch1 != null && activeTouch2 != null)
        {
            Global.isZooming = true;
            // 1. Panning
            float oldZ = z;
            // Averages both fingers' movement in world units and subtracts it, so the ground under
            // the fingers follows them.
            float deltaX = (CameraToWorld(activeTouch1.immediateDeltaX + activeTouch1.offsetX) + CameraToWorld(activeTouch2.immediateDeltaX + activeTouch2.offsetX)) * 0.5f;
            x -= deltaX;
            
            // During a pinch the pan is clamped hard instead of left to the spring.
            if(x < minX)
            {
                x = minX; 
            }
            else if(x > maxX)
            {
                x = maxX; 
            }
            
            float deltaY = (CameraToWorld(activeTouch1.immediateDeltaY + activeTouch1.offsetY) + CameraToWorld(activeTouch2.immediateDeltaY + activeTouch2.offsetY)) * 0.5f;
            
            y -= deltaY;
            
            if(y < minY)
            {
                y = minY; 
            }
            else if(y > maxY)
            {
                y = maxY; 
            }
            
            // 2. Zoom in and out
            float delta = Utils.GetLengthVector2(activeTouch2.previousX - activeTouch1.previousX, activeTouch2.previousY - activeTouch1.previousY) - Utils.GetLengthVector2(activeTouch2.x - activeTouch1.x, activeTouch2.y - activeTouch1.y);
            if (delta > 0)
            {
                delta = maxZ * (delta / screenRatio) * ZOOM_SPEED / 1.7f;
            }
            else
            {
                delta = maxZ * (delta / screenRatio) * zoomSpeed;
            }
            
            z += delta;
            
            // Below minZ half the step is undone and the size may overshoot by up to MIN_OFFSET_Z,
            // e.g. minZ 100 allows 75; the spring in Accelerate pulls it back once the pinch ends.
            if (z < minZ)
            {
                z -= delta * 0.5f;
                //Clamp Z
                z = Mathf.Clamp(z, minZ - MIN_OFFSET_Z, minZ);
            }
            else if (z > maxZ)
            {
                z = maxZ;
            }
            else if (z > minZ && z < maxZ)
            {
                worldTouch1.Set(activeTouch1.x, activeTouch1.y, 0);
                worldTouch1 = camera.ScreenToWorldPoint(worldTouch1);
                worldTouch2.Set(activeTouch2.x, activeTouch2.y, 0);
                worldTouch2 = camera.ScreenToWorldPoint(worldTouch2);
    
                centerPointBetweenTwoFingerInWorld.Set((worldTouch1.x + worldTouch2.x) / 2, (worldTouch1.z + worldTouch2.z) / 2);
                zoomDirection.Set(centerPointBetweenTwoFingerInWorld.x - cameraTransform.position.x, centerPointBetweenTwoFingerInWorld.y - cameraTransform.position.z);
                zoomDirection = zoomDirection.normalized;
    
                centerPointBetweenTwoFingerInScreen.Set((activeTouch1.x + activeTouch2.x) / 2, (activeTouch1.y + activeTouch2.y) / 2);
                zoomRatio = Mathf.Sqrt(Mathf.Pow(centerPointBetweenTwoFingerInScreen.x - Screen.width * 0.5f, 2) + Mathf.Pow(centerPointBetweenTwoFingerInScreen.y - Screen.height * 0.5f, 2)) / (Screen.height * 0.5f);
                x += -zoomDirection.x * zoomRatio * delta;
                y += -zoomDirection.y * zoomRatio * delta;
            }
            
            // Pan velocity is zeroed so releasing a pinch does not fling the view; only the size
            // rate is kept.
            vx = 0;
            vy = 0;
            vz = (z - oldZ) / elapsedSeconds;
            vz = Mathf.Min(Mathf.Max(vz, -MAX_Z_SPEED), MAX_Z_SPEED);
            CalculateScreenLength();
            
            zoomSpeed = ZOOM_SPEED * (z / maxZ);
        }
        else if(activeTouch1 != null && secondsSinceMultiTouch >= 0.1f)
        {
            // 3. One finger drag
            float deltaX = CameraToWorld(activeTouch1.immediateDeltaX + activeTouch1.offsetX);
            x -= deltaX;
            
            // A step that would leave the limits is undone and that axis stops, so it does not
            // coast into the edge; otherwise the flick velocity is stored for coasting after
            // release.
            if(x < minX || x > maxX)
            {
                x += deltaX;
                vx = 0;
            }
            else
            {
                vx = -activeTouch1.averageVelocityX * oneFingerDragSpeed;
            }
            
            float deltaY = CameraToWorld(activeTouch1.immediateDeltaY + activeTouch1.offsetY);
            y -= deltaY;
            
            
            if(y < minY || y > maxY)
            {
                y += deltaY;
                vy = 0;
            }
            else
            {
                vy = -activeTouch1.averageVelocityY * oneFingerDragSpeed;
            }
            
            // The spring keeps acting on zoom during a drag, returning a size left below minZ by a
            // pinch.
            vz = Accelerate(elapsedSeconds, z, minZ, maxZ, vz);
            z += vz * elapsedSeconds;
            
            if (z < minZ)
            {
                // Below minZ only 20% of the step is kept, e.g. a step of -5 nets -1.
                z -= (vz * elapsedSeconds) * 0.8f;
            }
            else if (z > maxZ)
            {
                z = maxZ; 
            }
        }
        else
        {
            // With no usable touch, pan and zoom coast and spring back toward the limits.
            Accelerate(elapsedSeconds);
        }
        
        
        // Once the camera moves, a touch that has travelled over offsetMove pixels from its start
        // is cancelled.
        if (vx != 0 || vy != 0 || vz != 0 || hadToForceZeroVelocity)
        {
            if (activeTouch1 != null)
            {
                if (Mathf.Abs(activeTouch1.x - activeTouch1.startX) > offsetMove
                    || Mathf.Abs(activeTouch1.y - activeTouch1.startY) > offsetMove)
                {
                    activeTouch1.isCancelled = true;
                }
            }
            
            
            if (activeTouch2 != null)
            {
                if (Mathf.Abs(activeTouch2.x - activeTouch2.startX) > offsetMove
                    || Mathf.Abs(activeTouch2.y - activeTouch2.startY) > offsetMove)
                {
                    activeTouch2.isCancelled = true;
                }
            }
        }
        
        // The size is applied before the limits are rebuilt, because CameraToWorld reads the new
        // orthographicSize.
        ChangeCameraSize(z);
        
        
        // Takes half the visible width and height off the map limits, e.g. size 200 on 1024x768
        // takes off 266.7 in x and 200 in y, so the screen edges stay on the map.
        minX = minCameraX + CameraToWorld(Screen.width * 0.5f);
        maxX = maxCameraX - CameraToWorld(Screen.width * 0.5f);
        minY = minCameraY + CameraToWorld(Screen.height * 0.5f);
        maxY = maxCameraY - CameraToWorld(Screen.height * 0.5f);
        
        x = Mathf.Clamp(x, minX, maxX);
        y = Mathf.Clamp(y, minY, maxY);
        
        oneFingerDragSpeed = z * DRAG_SPEED / minZ;
        
        // A shake during normal input is offset around the centre stored last frame, and the
        // centre is then moved to this frame's position.
        if(isShaking) 
        {
            shakeTotalElapsedSeconds += elapsedSeconds;
            
            if (shakeTotalElapsedSeconds > shakeDuration)
            {
                isShaking = false;
            }
            
            float falloffValue = 1 - Mathf.Clamp(shakeTotalElapsedSeconds / shakeDuration, 0, 1);
            previousShakeMagnitude = shakeStartPosition + randomDiminishingTarget(falloffValue);
            tmpVector3.Set(previousShakeMagnitude.x, previousShakeMagnitude.y, previousShakeMagnitude.z);
            shakeStartPosition.Set(x, z, y);
        }
        else
        {
            tmpVector3.Set(x, z, y);   
        }
        
        MoveCamera(tmpVector3);
    }
    
    /// <summary>
    /// Restarts any running shake; the magnitude is in (x, size, y) order, and only its x and z
    /// parts move the camera because MoveCamera drops the middle component.
    /// </summary>
    public void Shake(float duration, Vector3 shakeMagnitude, ShakeType shakeType = ShakeType.ADD)
    {
        shakeTotalElapsedSeconds = 0.0f;
        this.shakeMagnitude = shakeMagnitude;
        shakeDuration = duration;
    
        shakeStartPosition.Set(x, z, y);
        previousShakeMagnitude = Vector3.zero;

        isShaking = true;
    }
    
    /// <summary>
    /// Each axis is drawn uniformly within ±magnitude and scaled by the remaining falloff.
    /// </summary>
    private Vector3 randomDiminishingTarget(float falloffValue)
    {
        return new Vector3(UnityEngine.Random.Range(-shakeMagnitude.x, shakeMagnitude.x) * falloffValue,
                           UnityEngine.Random.Range(-shakeMagnitude.y, shakeMagnitude.y) * falloffValue,
                           UnityEngine.Random.Range(-shakeMagnitude.z, shakeMagnitude.z) * falloffValue);
    }
    
    public void DestroyScreenShot()
    {
        // Nulling the field makes the next GetScreenShot allocate a fresh texture.
        Destroy(screenShot);
        screenShot = null;
    }
    
    /// <summary>
    /// Coroutine that needs the screenshot camera passed to Init; it sets the widest screenshot
    /// size, hides the border alpha, renders at the main camera's pixel size and hands a
    /// one-third-size copy to completionHandler.
    /// </summary>
    public IEnumerator GetScreenShot(int layoutIndex, Action<int, Texture2D> completionHandler)
    {
        ChangeToMaxCameraSizeForScreenShot();
        
        ObjectManager.Instance.ChangeAlphaBorder(0f);
        
        screenShotWidth = UIManager.Instance.mainCamera.pixelWidth;
        screenShotHeight = UIManager.Instance.mainCamera.pixelHeight;
        
        RenderTexture renderTexture = new RenderTexture(screenShotWidth, screenShotHeight, 24);
        screenShotCamera.targetTexture = renderTexture;
        // Waits for the end of the frame before rendering the screenshot camera.
        yield return new WaitForEndOfFrame();
        screenShotCamera.Render();
        
        screenShotCamera.targetTexture = null;
        // Making the render texture active is what lets ReadPixels read the rendered image.
        RenderTexture.active = renderTexture;
        
        // The capture texture is created once and reused, so its size comes from the first
        // capture.
        if (screenShot == null)
        {
            screenShot = new Texture2D(screenShotWidth, screenShotHeight, TextureFormat.RGB24, false);
        }
        
        screenShot.ReadPixels(new Rect(0, 0, screenShotWidth, screenShotHeight), 0, 0);
        screenShot.Apply(false, false);
        
        // Scale the captured image down to a third of its size
        int scaledWidth = screenShotWidth / 3;
        // Integer division, e.g. 1024x768 becomes 341x256.
        int scaledHeight = screenShotHeight / 3;
        
        Texture2D scaledShot = new Texture2D(scaledWidth, scaledHeight, screenShot.format, false);
        Color[] scaledPixels = scaledShot.GetPixels(0);
        float stepX = 1.0f / scaledWidth;
        float stepY = 1.0f / scaledHeight;
        
        // Fills the smaller texture row by row, sampling the full capture bilinearly at uv =
        // (column / scaledWidth, row / scaledHeight).
        for (int pixelIndex = 0; pixelIndex < scaledPixels.Length; pixelIndex++)
        {
            int column = pixelIndex % scaledWidth;
            int row = pixelIndex / scaledWidth;
            scaledPixels[pixelIndex] = screenShot.GetPixelBilinear(stepX * column, stepY * row);
        }
        
        scaledShot.SetPixels(scaledPixels, 0);
        scaledShot.Apply(false, false);
        
        // The render texture is released here; the full-size capture stays in screenShot, and the
        // scaled copy goes to the handler.
        RenderTexture.active = null;
        Destroy(renderTexture);
        
        completionHandler(layoutIndex, scaledShot);
    }
    
    /// <summary>
    /// Keeps the current height, and Global.isDraggingCamera ends true only when the x or z
    /// position actually changed.
    /// </summary>
    public void MoveCamera(Vector3 aDirection)
    {
        Global.isDraggingCamera = false;
        tmpVector3.Set(aDirection.x, cameraTransform.position.y, aDirection.z);
        if (cameraTransform.position != tmpVector3)
        {
            cameraTransform.position = new Vector3(aDirection.x, cameraTransform.position.y, aDirection.z);
            Global.isDraggingCamera = true;
        }
    }
    
    /// <summary>
    /// Unlike ChangeCameraSize, it switches the shader even when the size is unchanged or edit mode
    /// is on, has no null checks and also writes z.
    /// </summary>
    public void ForceChangeCameraSize(float aSize)
    {
        if (aSize < maxZ * 0.5f)
        {
            Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT, false);            
        }
        else
        {
            Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT_CUTOUT, false);
        }
        
        if (camera.orthographicSize == aSize)
        {
            return;
        }

        z = aSize;
        camera.orthographicSize = aSize;
        hudTextCamera.orthographicSize = aSize;
        // The HUD gets the size relative to maxZ, e.g. 150 / 300 = 0.5.
        hudRoot.SetCameraSize(aSize/maxZ);
    }
    
    /// <summary>
    /// Jumps to the widest size and recentres on world x and z of 0 at the current height.
    /// </summary>
    public void ChangeToMaxCameraSize()
    {
        ForceChangeCameraSize(MaxZ);
        MoveCamera(new Vector3(0, cameraTransform.position.y, 0));
    }
    
    /// <summary>
    /// Sets only the size; the screenshot camera's position is left as it is.
    /// </summary>
    public void ChangeToMaxCameraSizeForScreenShot()
    {
        screenShotCamera.orthographicSize = maxZScreenshotCamera;
    }
    
    /// <summary>
    /// Below half of maxZ, e.g. 150 for maxZ 300, the TRANSPARENT shader is chosen, otherwise
    /// TRANSPARENT_CUTOUT; in edit mode the shader is left alone.
    /// </summary>
    public void ChangeCameraSize(float aSize)
    {
        if (camera.orthographicSize == aSize)
        {
            return;
        }
        
        if(hudRoot!= null && hudTextCamera != null && camera != null)
        {
            if(Global.isEditMode == false)
            {
                if (aSize < maxZ * 0.5f)
                {
                    Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT, false);
                }
                else
                {
                    Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT_CUTOUT, false);
                }
            }

            camera.orthographicSize = aSize;
            hudTextCamera.orthographicSize = aSize;
            hudRoot.SetCameraSize(aSize/maxZ);
        }
    }
    
    /// <summary>
    /// FollowObject tweens through this method so the shader is not switched on every step;
    /// OnCompleteFollowObject picks the shader once at the end.
    /// </summary>
    public void ChangeCameraSizeWithoutChangeShader(float aSize)
    {
        if (camera.orthographicSize == aSize)
        {
            return;
        }
        
        if(hudRoot!= null && hudTextCamera != null && camera != null)
        {
            camera.orthographicSize = aSize;
            hudTextCamera.orthographicSize = aSize;
            hudRoot.SetCameraSize(aSize/maxZ);
        }
    }
    
    /// <summary>
    /// Clears pan state, velocity and touches and leaves the camera where it is; the next update
    /// that runs moves it toward the clamped (0, 0).
    /// </summary>
    public void Reset()
    {
        x = 0;
        y = 0;
        z = camera.orthographicSize;
        
        vx = 0;
        vy = 0;
        vz = 0;
        
        activeTouch1 = null;
        activeTouch2 = null;
        secondsSinceMultiTouch = 10000;
    }
    
    /// <summary>
    /// Converts pixels to world units, e.g. size 200 on a 768 px high screen gives 200 / 384 ≈ 0.52
    /// per pixel.
    /// </summary>
    public float CameraToWorld(float length)
    {
        return length * camera.orthographicSize / (Screen.height * 0.5f);
        
    }
    
    /// <summary>
    /// Cancels running tweens, then tweens size and position toward obj over MOVE_TIME; the limits
    /// are taken from the target size rather than the current one.
    /// </summary>
    public void FollowObject(Transform obj, float cameraSize = 200, bool lockCamera = false)
    {
        LeanTween.cancel(camera.gameObject);
        LeanTween.cancel(cameraTransform.gameObject);
        
        float updatedX = obj.position.x;
        float updatedY = obj.position.z;
        
        // Half the visible width at the target size is cameraSize * width / height, e.g. 200 on
        // 16:9 gives about 355.6.
        minX = minCameraX + Screen.width * 0.5f * cameraSize/(Screen.height*0.5f);
        maxX = maxCameraX - Screen.width * 0.5f * cameraSize/(Screen.height*0.5f);
        minY = minCameraY + Screen.height * 0.5f * cameraSize/(Screen.height*0.5f);
        maxY = maxCameraY - Screen.height * 0.5f * cameraSize/(Screen.height*0.5f);
        
        updatedX = Mathf.Clamp(updatedX, minX, maxX);
        updatedY = Mathf.Clamp(updatedY, minY, maxY);
        
        tmpVector3.Set(updatedX, cameraTransform.position.y, updatedY);
        
        Hashtable options = new Hashtable();
        options.Add("ease",LeanTweenType.easeOutQuart);
        LeanTween.value(camera.gameObject, ChangeCameraSizeWithoutChangeShader, camera.orthographicSize, cameraSize, MOVE_TIME, options);
        
        Hashtable options1 = new Hashtable();
        // LeanTween calls OnCompleteFollowObject by name on this GameObject when the move ends.
        options1.Add("onComplete", "OnCompleteFollowObject");
        options1.Add("onCompleteTarget", gameObject);
        options1.Add("ease", LeanTweenType.easeOutQuart);
        LeanTween.move(cameraTransform.gameObject, tmpVector3, MOVE_TIME, options1);
        
        followTarget = obj;
        
        if (lockCamera)
        {
            isFollowingTarget = true;
        }
        
        // Suspends touch handling in DoUpdate until OnCompleteFollowObject clears it.
        useTarget = true;
    }
    
    /// <summary>
    /// Copies the tweened position and size back into the state fields, so input resumes from where
    /// the tween ended.
    /// </summary>
    void OnCompleteFollowObject()
    {
        x = cameraTransform.position.x;
        z = camera.orthographicSize;
        y = cameraTransform.position.z;
        useTarget = false;
        
        if(camera.orthographicSize < maxZ * 0.5f)
        {
            Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT, true);
        }
        else
        {
            Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT_CUTOUT, true);
        }
    }
    
    public void StopFollowObject()
    {
        isFollowingTarget = false;
    }
    
    /// <summary>
    /// Does nothing while a touch owns the camera; otherwise it tweens to the clamped point like
    /// FollowObject but without a follow target.
    /// </summary>
    public void ImpulseTo(float worldX, float worldY, float cameraSize = 200f)
    {
        if(activeTouch1 == null && activeTouch2 == null)
        {
            LeanTween.cancel(camera.gameObject);
            LeanTween.cancel(cameraTransform.gameObject);
            
            minX = minCameraX + Screen.width * 0.5f * cameraSize/(Screen.height*0.5f);
            maxX = maxCameraX - Screen.width * 0.5f * cameraSize/(Screen.height*0.5f);
            minY = minCameraY + Screen.height * 0.5f * cameraSize/(Screen.height*0.5f);
            maxY = maxCameraY - Screen.height * 0.5f * cameraSize/(Screen.height*0.5f);
            
            worldX = Mathf.Clamp(worldX, minX, maxX);
            worldY = Mathf.Clamp(worldY, minY, maxY);
            
            tmpVector3.Set(worldX, cameraTransform.position.y, worldY);
            
            Hashtable options = new Hashtable();
            options.Add("ease",LeanTweenType.easeOutQuart);
            options.Add("useEstimatedTime",true);
            // Tweens through ChangeCameraSize, so the shader can switch partway through.
            LeanTween.value(camera.gameObject, ChangeCameraSize, camera.orthographicSize, cameraSize, MOVE_TIME, options);
            
            Hashtable options1 = new Hashtable();
            options1.Add("onComplete", "OnCompleteFollowObject");
            options1.Add("onCompleteTarget", gameObject);
            options1.Add("ease", LeanTweenType.easeOutQuart);
            options1.Add("useEstimatedTime",true);
            LeanTween.moveLocal (cameraTransform.gameObject, tmpVector3, MOVE_TIME, options1);
            
            useTarget = true;
        }
    }
    
    /// <summary>
    /// Spring-damper for one axis: outside the range the distance pulls back with strong damping,
    /// and inside only friction slows it, e.g. 10 below min at rest gives 1800, so 0.02 s adds 36
    /// to velocity.
    /// </summary>
    public float Accelerate(float elapsedSeconds, float position, float min, float max, float velocity)
    {
        float accel = 0;
        
        if (position < min) 
        {
            float dist = min - position;
            accel = (dist * SPRING_CONSTANT) - (FRICTION_OUT_OF_BOUNDS * velocity);
        } 
        else if (position > max)
        {
            float dist = max - position;
            accel = (dist * SPRING_CONSTANT) - (FRICTION_OUT_OF_BOUNDS * velocity);
        }
        else
        {
            accel = -1 * FRICTION * velocity;
        }
        
        velocity += accel * elapsedSeconds;
        
        // Very small velocities snap to zero so coasting ends exactly.
        if (Mathf.Abs(velocity) < 0.001f)
        {
            velocity = 0;
        }
        
        return velocity;
    }
    
    public void Accelerate(float elapsedSeconds)
    {
        if (useTarget)
        {
            vx = Accelerate(elapsedSeconds, x, targetX, targetX, vx);
            vy = Accelerate(elapsedSeconds, y, targetY, targetY, vy);
            vz = Accelerate(elapsedSeconds, z, targetZ, targetZ, vz);
        }
        else
        {
            // When zoomed past maxZ, the limits are made to satisfy minX <= 0 <= maxX and likewise
            // for y, so the range always contains 0.
            if (z - maxZ > 0)
            {
                minX = minX < 0 ? minX : -minX;
                maxX = maxX > 0 ? maxX : -maxX;
                minY = minY < 0 ? minY : -minY;
                maxY = maxY > 0 ? maxY : -maxY;
            }
            
            vx = Accelerate(elapsedSeconds, x, minX, maxX, vx);
            vy = Accelerate(elapsedSeconds, y, minY, maxY, vy);
            vz = Accelerate(elapsedSeconds, z, minZ, maxZ, vz);
        }
        
        // Everything stops once the combined speed is under 16, e.g. (10, 10, 5) gives 225 < 256,
        // and a target spring ends too.
        if (vx * vx + vy * vy + vz * vz < MIN_VELOCITY * MIN_VELOCITY)
        {
            vx = 0;
            vy = 0;
            vz = 0;
            useTarget = false;
        }
        
        // Positions advance by only 80% of the velocity step.
        x += vx * elapsedSeconds*0.8f;
        y += vy * elapsedSeconds*0.8f;
        z += vz * elapsedSeconds*0.8f;
        
        // Pan is clamped hard here, while the size is left for the spring to correct.
        x = Mathf.Clamp(x, minX, maxX);
        y = Mathf.Clamp(y, minY, maxY);
    }
}
