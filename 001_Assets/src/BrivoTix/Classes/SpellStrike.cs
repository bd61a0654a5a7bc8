/*
 * Runs one spell after it is cast. Nothing happens until Init is called. Init stores the cast
 * parameters and schedules a timer that depends on spellType. Each tick plays the deploy sound
 * once and has the SoldierManager apply the effect. The repeating spells remove this component
 * once their strikes or duration run out.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;



public class SpellStrike : MonoBehaviour {
	
	
	private SoldierManager soldierManager;
	
	
	private int numStrike;
	private int strikeArea;
	private int spellType;
	private Tile attackTile;
	private Vector3 spellPos;
	private float spellTime=0f;
	private bool isPlaySound=false;
	private int spellIndex;
	
	public void Init(int sIndex, int sType, int nStrikes, int sArea, float strikeInterval,Tile aTile, Vector3 sPos, SoldierManager manager, float sDuration = 1){
		
		spellType = sType;
		numStrike = nStrikes;
		attackTile = aTile;
		strikeArea = sArea;
		spellPos = sPos;
		soldierManager=manager;
		// An absolute deadline counted from Init, not from the first tick; only the jump spell
		// reads it.
		spellTime = Time.time + sDuration;
		isPlaySound = false;
		spellIndex= sIndex;
		// Type 16 strikes from 1.3 s; type 20 fires once at 2 s, with sounds at 0 and 1.2 s; type
		// 19 ticks every 0.1 s until the deadline; 17 and every other type use SpellEffect.
		switch(spellType){
		case 16:
			InvokeRepeating("LightingSpellEffect",1.3f,strikeInterval);
			break;
		case 20:
			AudioManager.Instance.PlaySound("FreezeSpell_Active",1);
			Invoke ("PlayFreezeSpellDropSound", 1.2f);
			Invoke("FreezeSpellEffect",2f);
			break;
		case 19:
			InvokeRepeating("JumpSpellEffect",1f,0.1f);
			break;
		case 17:
			InvokeRepeating ("SpellEffect", 1f, strikeInterval);
			break;
		default:
			InvokeRepeating ("SpellEffect", 1f, strikeInterval);
			break;
		}
	}
	
	
	public void JumpSpellEffect(){
		if(!isPlaySound){
			isPlaySound=true;
			AudioManager.Instance.PlaySound(	SoldierReference.spellNames[spellIndex]+"_Deploy",1);
		}
		if(spellTime<Time.time){
			CancelInvoke("JumpSpellEffect");
			// Destroy(this) removes only this component, not its GameObject.
			Destroy(this);
			return;
		}
		soldierManager.JumpSpellEffect(spellPos);			
		
	}
	
	// for BOLT spell
	public void LightingSpellEffect(){
		if(!isPlaySound){
			isPlaySound=true;
			AudioManager.Instance.PlaySound(	SoldierReference.spellNames[spellIndex]+"_Deploy",1);
		}
		// The count is checked before striking, so nStrikes strikes are followed by one more tick
		// that cleans up; nStrikes 0 strikes nothing.
		if(numStrike==0){
			CancelInvoke("LightingSpellEffect");
			Destroy(this);
			return;
		}
		
		// This local shadows the field and draws a distance from 0 to strikeArea-1; distance 0
		// hits attackTile itself.
		int strikeArea = UnityEngine.Random.Range (0, this.strikeArea);
		
		// Picks one of eight directions. For example, attackTile (10,10) with distance 2 and case
		// 3 strikes (12,12).
		switch(UnityEngine.Random.Range (0,8)){
		case 0:
			soldierManager.LightingSpellEffect(attackTile.xPos, attackTile.yPos-1*strikeArea);
			break;
		case 1:
			soldierManager.LightingSpellEffect(attackTile.xPos+1*strikeArea, attackTile.yPos-1*strikeArea);
			break;
		case 2:
			soldierManager.LightingSpellEffect(attackTile.xPos+1*strikeArea, attackTile.yPos);
			break;
		case 3:
			soldierManager.LightingSpellEffect(attackTile.xPos+1*strikeArea, attackTile.yPos+1*strikeArea);
			break;
		case 4:
			soldierManager.LightingSpellEffect(attackTile.xPos, attackTile.yPos+1*strikeArea);
			break;
		case 5:
			soldierManager.LightingSpellEffect(attackTile.xPos-1*strikeArea, attackTile.yPos+1*strikeArea);
			break;
		case 6:
			soldierManager.LightingSpellEffect(attackTile.xPos-1*strikeArea, attackTile.yPos);
			break;
		case 7:
			soldierManager.LightingSpellEffect(attackTile.xPos-1*strikeArea, attackTile.yPos-1*strikeArea);
			break;

		}
		numStrike--;
	}
	
	
	// for FREEZE spell
	private void PlayFreezeSpellDropSound(){
		AudioManager.Instance.PlaySound("FreezeSpell_Drop",1);
	}
	
	public void FreezeSpellEffect(){
		// Applied once at the target tile; nothing here repeats or counts down.
		soldierManager.FreezeSpellEffect(attackTile.xPos, attackTile.yPos);
	}

	// for HEAL, RAGE and other spells
	public void SpellEffect(){
		if(!isPlaySound){
			isPlaySound=true;
			AudioManager.Instance.PlaySound(	SoldierReference.spellNames[spellIndex]+"_Deploy",1);
		}
		if(numStrike==0){
			CancelInvoke("SpellEffect");
			Destroy(this);
			return;
		}
		// Types outside 17, 18 and 19 still tick and use up strikes, but no effect is called.
		switch(spellType){
		case 17:
			soldierManager.HealSpellEffect(spellPos);
			break;
		case 19:
			soldierManager.JumpSpellEffect(spellPos);
			break;
		case 18:
			soldierManager.RageSpellEffect(spellPos);
			break;
		}
		numStrike--;
	}
}
