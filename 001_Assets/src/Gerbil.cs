/*
 * Detonator that runs with a cart and explodes on JumpOff: it spawns an explosion effect, shakes
 * the game camera one frame later and plays the jump-off. PlayQuickSand sets a flag that skips the
 * explosion and shake, and Substart clears it.
 */
using UnityEngine;
using System.Collections;

public class Gerbil : DortefenCharacter
{
    private bool isQuickSandEffect = false;

	public override void Substart()
    {
        this.characterName = "Detonator";

        isQuickSandEffect = false;
    }

    public override string GetRunAnimation()
    {
        return "RunWithCart";
    }

    public override void PlayQuickSand()
    {
        isQuickSandEffect = true;
        PlayJumpOff();
    }

    public override void JumpOff()
    {
        if (!isQuickSandEffect)
        {
            EffectManager.Instance.Add(EffectReference.Type.DetonatorBombExplodes, this.thisTransform.position, 2.5f);
            StartCoroutine(ScreenShake());
            PlayJumpOff();
        }
    }

    private IEnumerator ScreenShake()
    {
        // Waits one frame before the shake; the cast throws if the current screen is not a
        // FightScreen.
        yield return null;
        ((FightScreen)Director.Instance.currentScreen).gameCamera.Shake(0.5f, new Vector3(3f, 3f, 3f), ShakeType.CrazyScreenShake);
    }
}
