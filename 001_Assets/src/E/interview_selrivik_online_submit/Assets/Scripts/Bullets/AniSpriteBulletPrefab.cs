/*
 * Shows an instant lightning shot. A lazily created LightBolt child is stretched from effectPos to
 * targetPos, an effect is added at each end, and OnBulletReachedDestination is invoked 0.15 s
 * later to resolve the hit. SubPrepare records the start point, and SetEffectPos can replace it
 * before StartShoot runs. Awake must run first so the bolt exists and starts hidden.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class AniSpriteBulletPrefab : UnitBulletPrefab
{
    private tk2dSpriteAnimator animator;

    private float distanceToTarget;

    private bool isSettingScale;

    private Vector3 effectPos;

    public LightBolt laserBulletPrefab;

    [SerializeField]
    private LightBolt laserBullet;

    private float distanceDivider = 4.5f;

    private LightBolt LaserBullet
    {
        // On first access, instantiates the lightning prefab from Resources and parents it under
        // this bullet so it follows it. Later accesses return the cached instance.
        get
        {
            if (laserBullet == null)
            {
                GameObject gameObject = Object.Instantiate(Resources.Load("Prefabs/Effects_Lanrerix/Prefab/LightningBulletPrefab")) as GameObject;
                if (gameObject == null)
                {
                    Debug.Log("<color=orange> Game object G is null / Fail to load game object ????</color>");
                }
                laserBullet = gameObject.gameObject.GetComponent<LightBolt>();
                if (laserBullet == null)
                {
                    Debug.Log("<color=red> No Light Bolt component ????</color>");
                }
                laserBullet.gameObject.transform.parent = base.gameObject.transform;
                return laserBullet;
            }
            return laserBullet;
        }
        set
        {
            laserBullet = value;
        }
    }

    private void Awake()
    {
        // Reading LaserBullet here forces the bolt to be created at spawn, so it stays hidden
        // until StartShoot.
        LaserBullet.gameObject.SetActive(false);
        thisTransform = base.transform;
        animator = GetComponentInChildren<tk2dSpriteAnimator>();
        animator.gameObject.SetActive(false);
    }

    public override void SubPrepare()
    {
        distanceToTarget = Vector3.Distance(thisTransform.position, targetPos);
        isSettingScale = false;
        // Hard-codes the parent type as 34. The base HitToTarget special-cases only -1, 5, 6, 8
        // and 15, so this bullet takes its generic damage branches.
        parentUnitType = 34;
        effectPos = thisTransform.position;
    }

    public override void StartShoot()
    {
        // Enabling triggers LightBolt.OnEnable, which hides the bolt again after 0.15 s, the same
        // delay as the hit callback below.
        LaserBullet.gameObject.SetActive(true);
        // Each endpoint setter recomputes the bolt transform, so the final placement uses both new
        // points.
        LaserBullet.StartPosition = effectPos;
        laserBullet.EndPosition = targetPos;        
        EffectManager.Instance.Add(EffectReference.Type.ElectricalTowerProjectile, effectPos, 2.5f);
        EffectManager.Instance.Add(EffectReference.Type.ElectricalTowerProjectileHits, targetPos, 2.5f);
        // Invoked by string name, so renaming the method silently stops the hit from being
        // applied.
        Invoke("OnBulletReachedDestination", 0.15f);
    }

    public void SetEffectPos(Vector3 ePos)
    {
        effectPos = ePos;
    }
}
