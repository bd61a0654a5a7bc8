// The modes that GameCamera.Shake is asked for.
public enum ShakeType
{
    ADD,
    ALL_AXIS,
    SCREEN_ONLY,
    SMALL,
    Sine,
    linear,
    CrazyScreenShake
}
