/*
 * Loads effect rows from the "Effects" reference data into a static list and looks them up by
 * effect kind. Init must run before Get. It clears listEffect, then builds one EffectReference per
 * row from column 0, the numeric kind, and column 2, a comma-separated list of effect names.
 * Column 1 is ignored. Get scans that shared list for the first row of the requested kind and,
 * before returning it, passes each of that row's names to
 * EffectPrefabManager.Instance.LoadTexture.
 */
using System.Collections.Generic;

public class EffectReference
{
	/// <summary>
	/// The numeric values are the ids stored in column 0 of the data, and Get matches rows by these
	/// numbers.
	/// </summary>
	public enum Type
	{
		AllBuildingsPlaceOnGround = 0,
		AllBuildingsDestruction2x23x3 = 1,
		AllBuildingsDestruction4x45x5 = 2,
		AllBuildingsDestroyedOrContinuous = 3,
		AllBuildingsUpgrade = 4,
		AllBuildingsUnderAttack = 5,
		CannonFireProjectile = 6,
		CannonProjectileTrail = 7,		
		ConnonProjectileHits = 8,

		JunkMortarFireProjectile = 9,
		JunkMortarProjectileTrail = 10,
		JunkMortarProjectileHits = 11,
		
		FireworkLauncherProjectile = 12,
		FireworkLauncherProjectileTrail = 13,		
		FireworkLauncherProjectileHits = 14,
		
		LaserGunProjectile = 15,
		LaserGunProjectileHitsLevel1_3 = 16,
		LaserGunProjectileHitsLevel4 = 17,
		
		ElectricalTowerProjectile = 18,
		ElectricalTowerProjectileHits = 19,
		ElectricalTowerRevealOnGrass = 20,
		ElectricalTowerRevealOnConcrete = 21,
		
		MolotovTowerFlamingBarrels = 22,
	
		HomingMissileFires = 23,
		HomingMissileIgnition = 24,
		HomingMissileHits = 25,
		
		SurfaceToAirFires = 26,
		SurfaceToAirIgnition = 27,
		SurfaceToAirHits = 28,
		
		ExplosivesExplode = 29,
		ExplosivesIdle = 30,

		CrateOfExplosivesExplode = 31,
		CrateOfExplosivesIdle = 32,
		
		HydraulicTrapSprung = 33,
		HydraulicTrapSmoke = 34,

		FireTowerProjectile = 35,
		FireTowerHit = 36,
		FireTowerEffect = 37,
		         
		CommunicationCenterRadioWaves = 38,  
		
		LaboratoryResearch = 39,
		
		SandBoxFirePit = 40,
		
		CoffeeMakerCollect = 41,
		CoffeeMakerProduction = 42,
		EnergyDrinkMachineCollect = 43,
		MoneyPrinterCollectCash = 44,
		SkullCollectCoffee = 45,
		
		FireFountainFireball = 46,

		AirSupportHealingCrateLands = 47,
		AirSupportHealingAfterEffect = 48,

		AirSupportBombCrateLands = 49,

		AirSupportJumpCrateLands = 50,
		AirSupportJumpAfterEffect = 51,

		AirSupportRageCrateLands = 52,

		AirSupportFreeze = 53,

		SoldierAttack = 54,
		
		SniperProjectileHits = 55,
		SniperProjectileTrail = 56,
		
		ThiefStealingMoney = 57,
		
		KnightAttack = 58,
		RobotAttack = 59,
		RobotSplitInTwo = 60,
		RobotUnitDies = 61,
		
		KittyKidSummon = 62,
		KittyKidProjectileTrail = 63,
		KittyKidProjectileHits = 64,
		
		HoneyBadgerRiderAttack = 65,
		
		MonkeyAttack = 66,
		MonkeySleep = 67,
		MonkeyAbility = 68,
		
		LanrerixTankProjectileFires = 69,
		LanrerixTankProjectileTrail = 70,
		LanrerixTankExhaustPipe = 71,
		LanrerixTankProjectileHits = 72,
		LanrerixTankSleep = 73,
		LanrerixTankDazed = 74,
		LanrerixTankAbility = 75,

		GiantAttack = 76,
		
		FirefighterAttack = 77,
		
		DetonatorBombExplodes = 78,
		DetonatorIdle = 79,
		
		QuadcopterBombLands = 80,
		QuadcopterUnitDeath = 81,
		
		SirMolotovProjectileTrail = 82,
		SirMolotovProjectileLands = 83,
		SirMolotovCocktailBurning = 84,
		
		MedicHealingEffect = 85,
		MedicProjectileHits = 86,
		
		DragonBreathFire = 87,
		DragonFireHits = 88,
		
		JetpackTrooperExhaust = 89,
		JetpackTrooperShotgunFire = 90,
		JetpackTrooperProjectileHits = 91,

		TroopUpgrade = 92,

		TroopDeath = 93,
		
		TroopDeployment = 94,
		
		TroopTargetLocated = 95,
		
		LevelUpScreen = 96,
		
		BattleWon = 97,
		
		AchievementCollect = 98,

        Total = 99,

		CannonBulletHitLightning1 = 100,
		CannonBulletHitLightning2 = 101,
    }
	
	public Type type;
	public string[] effectNames;

    /// <summary>
    /// The int is cast to Type with no range check, so an id with no named member keeps its number
    /// and is matched only by that number. Split keeps empty entries and does not trim each part,
    /// so "a, b" yields "a" and " b".
    /// </summary>
    public EffectReference(int type, string effectNames)
    {
        this.type = (Type)type;
        this.effectNames = effectNames.Split(new char[] { ',' });
    }

	/// <summary>
	/// This list is shared by every caller, filled only by Init and scanned in row order by Get.
	/// </summary>
	public static List<EffectReference> listEffect = new List<EffectReference>();
	
	public static void Init ()
	{
		// Clearing first lets Init run again without duplicating rows.
		listEffect.Clear();
		int lineCount = 0;
		string data = string.Empty;
		string[,] csvLines = CSVReader.GetDataReference("Effects", data, out lineCount);
		for (int i=0; i<lineCount; ++i)
        {
            listEffect.Add(new EffectReference(
                                     int.Parse(csvLines[i, 0]),
                                     csvLines[i, 2].Trim()));
		}
	}
	
	public static EffectReference Get(Type type)
	{
		// Count is read once before the loop. The first row with a matching kind wins, so a
		// repeated id in the data hides the later rows.
		for (int i = listEffect.Count, j = 0; j < i; j++)
        {
            if (listEffect[j].type == type)
            {
                // This runs on every successful lookup, not only the first, and covers each name,
                // including an empty one left by a trailing comma.
                for (int k = 0; k < listEffect[j].effectNames.Length; k++)
                {
                    EffectPrefabManager.Instance.LoadTexture(listEffect[j].effectNames[k]);
                }
                return listEffect[j];
			}
		}
		// A missing kind is logged and returns null, so callers must check the result.
		Utils.Log("EffectReference Get Error " + type);
		return null;
	}
}
