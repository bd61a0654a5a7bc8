/*
 * Fills one inbox battle-log row from a JSON record, showing the attack or defense view depending
 * on which inbox tab is current when UpdateRowData runs. The record's data field is a JSON string,
 * parsed once per update, that feeds the loot, trophy, result, star, replay, clan and elapsed-time
 * widgets. Row buttons are pointed at the given parent with a player id, name, clan id and row
 * index. The used-unit strip is rebuilt from pooled items, one for each unit slot with a positive
 * count.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class BattleItemDragRow : DragRowExtend
{
	public JSONObject rowData;
	
	private BattleItemScript battleItemScript;
	private         Boomlagoon.JSON.JSONObject datas;
	private string                             replayId;
	private         string                     tempClanId;
	private         string                     tempClanName;
	private         int                        tempClanSymbol;
	private         bool                       tempBool;
	public          UIButtonMessage            btnInvite;
	private         UsedUnitScript             usedUnitScript;
	private         int                        clanUnitSymbol;
	private         Transform                  usedUnit;
	private         int[]                      units;
	private         int[]                      unitLevel;
	
	public override void Init (DraggableCameraExtend draggableCameraExtend, JSONObject rowData)
	{
		base.Init(draggableCameraExtend, rowData);
		this.rowData = rowData;
	}
	
#region implemented abstract members of DragRowExtend
	
	public override void UpdateRowData (int rowIndex, GameObject parent)
	{
		bool isAttackLog = UIInbox.Instance.currentTab == UIInbox.TabType.INBOX_ATTACK_LOG;
		
		replayId = rowData.GetString("replayId");
		
		// Every backslash is removed from the stored string before it is parsed.
		datas = Boomlagoon.JSON.JSONObject.Parse(rowData.GetString("data").Replace("\\", string.Empty));
		
		battleItemScript = child.GetComponent<BattleItemScript>();
		
		battleItemScript.goldLabel.text = datas.GetInt("gold").ToString("N0");
		battleItemScript.waterLabel.text = datas.GetInt("water").ToString("N0");
		
		int oilAmount = datas.GetInt("darkWater");
		
		// The darkWater row is shown only for a positive amount; otherwise its parent object is
		// hidden.
		if(oilAmount > 0)
		{
			battleItemScript.oilLabel.transform.parent.gameObject.SetActive(true);
			battleItemScript.oilLabel.text = oilAmount.ToString("N0");
		}
		else
		{
			battleItemScript.oilLabel.transform.parent.gameObject.SetActive(false);
		}
		
		battleItemScript.rowBtnMessage.target = parent;
		battleItemScript.rowBtnMessage.functionName = "ShowTipbox";
		
		bool isWinner = true;
		
		battleItemScript.username.overflowMethod = UILabel.Overflow.ResizeFreely;
		
		// In the attack log the row describes the opponent and the revenge controls are hidden. A
		// trophy gain of zero or less counts as a loss.
		if(isAttackLog)
		{
			battleItemScript.rowBtnMessage.inputParams = new object[]{ datas.GetString("opponentId"), datas.GetString("opponentName"), datas.GetString("opponentClanId"), rowIndex };
			
			battleItemScript.trophyLabel.text = datas.GetInt("opponentTrophy").ToString("N0");
			battleItemScript.gainedTrophyLabel.text = datas.GetInt("gainedTrophy").ToString();
			battleItemScript.username.text = Utils.ChatUnescape(datas.GetString("opponentName"));
			tempClanName = Utils.ChatUnescape(datas.GetString("opponentClanName"));
			tempClanSymbol = datas.GetInt("opponentClanSymbol");
			clanUnitSymbol = datas.GetInt("userClanSymbol");
			
			tempClanId = datas.GetString("opponentClanId");
			
			battleItemScript.notRevenge.gameObject.SetActive(false);
			battleItemScript.btnRevenge.gameObject.SetActive(false);
			
			if(datas.GetInt("gainedTrophy") <= 0)
			{
				isWinner = false;
				
				battleItemScript.resultLabel.SetText("PopupInbox_Result_AttackLost");
			}
			else
			{
				battleItemScript.resultLabel.SetText("PopupInbox_Result_AttackWon");
			}
		}
		else // defense log
		{
			battleItemScript.rowBtnMessage.inputParams = new object[]{ datas.GetString("userId"), datas.GetString("username"), datas.GetString("userClanId"), rowIndex };
			battleItemScript.trophyLabel.text = datas.GetInt("userTrophy").ToString("N0");
			// In the defense log gainedTrophy is shown with its sign flipped, so 12 displays as
			// -12. A value of zero or more counts as a lost defense, which means 0 is a loss in
			// both logs.
			battleItemScript.gainedTrophyLabel.text = (-datas.GetInt("gainedTrophy")).ToString();
			battleItemScript.username.text = Utils.ChatUnescape(datas.GetString("username"));
			tempClanName = Utils.ChatUnescape(datas.GetString("userClanName"));
			tempClanSymbol = datas.GetInt("userClanSymbol");
			clanUnitSymbol = datas.GetInt("userClanSymbol");
			
			tempClanId = datas.GetString("userClanId");
			
			if(rowData.GetBoolean("canRevenge"))
			{
				battleItemScript.btnRevenge.gameObject.SetActive(true);
				battleItemScript.notRevenge.gameObject.SetActive(false);
				battleItemScript.btnRevenge.target = parent;
				battleItemScript.btnRevenge.functionName = "EventRevenge";
				// The revenge index counts from the other end of the list: with a defenseLogCount
				// of 10, row 0 passes 9 and row 9 passes 0.
				battleItemScript.btnRevenge.inputParams = new object[]{ datas.GetString("userId"), UIInbox.Instance.defenseLogCount - rowIndex - 1};
			}
			else
			{
				battleItemScript.btnRevenge.gameObject.SetActive(false);
				battleItemScript.notRevenge.gameObject.SetActive(true);
			}
			
			if(datas.GetInt("gainedTrophy") >= 0)
			{
				isWinner = false;
				battleItemScript.resultLabel.SetText("PopupInbox_Result_DefenseLost");
			}
			else
			{
				battleItemScript.resultLabel.SetText("PopupInbox_Result_DefenseWon");
			}
		}
		
		battleItemScript.btnInfo.ResetAnchors();
		battleItemScript.btnInfo.UpdateAnchors();
		
		// Blue backgrounds mark a win and brown ones a loss.
		if(isWinner)
		{
			battleItemScript.background1.spriteName = "Global_Window_DivBlue";
			battleItemScript.background2.spriteName = "Global_Window_DivBlue";
		}
		else
		{
			battleItemScript.background1.spriteName = "Global_Window_DivBrown";
			battleItemScript.background2.spriteName = "Global_Window_DivBrown";
		}
		
		battleItemScript.percentLabel.text = datas.GetInt("percentDamage") + "%";
		
		if(datas.GetInt("numStars") > 0)
		{
			battleItemScript.starPanel.SetActive(true);
			
			// Exactly three star sprites are set, so stars must hold at least three. A numStars of
			// 2 gives full, full, empty, and 0 hides the whole panel.
			for(int i=0; i<3; i++)
			{
				if(i < datas.GetInt("numStars"))
				{
					battleItemScript.stars[i].spriteName = "Achievements_StarSmall_Full";
				}
				else
				{
					battleItemScript.stars[i].spriteName = "Achievements_StarSmall_Empty";
				}
			}
		}
		else
		{
			battleItemScript.starPanel.SetActive(false);
		}
		
		if(!string.IsNullOrEmpty(replayId))
		{
			battleItemScript.btnReplay.gameObject.SetActive(true);
			battleItemScript.notReplay.gameObject.SetActive(false);
			battleItemScript.btnReplay.target = parent;
			battleItemScript.btnReplay.functionName = "ReplayBattle";
			battleItemScript.btnReplay.inputParams = new object[]{ replayId, rowData, false, isAttackLog };
		}
		else
		{
			battleItemScript.btnReplay.gameObject.SetActive(false);
			battleItemScript.notReplay.gameObject.SetActive(true);
		}
		
		// Clan info appears only when the clan id is non-empty and the clan name is neither null
		// nor empty.
		if(tempClanId != string.Empty && tempClanName != null && tempClanName != string.Empty)
		{
			battleItemScript.clanInfo.gameObject.SetActive(true);
			battleItemScript.clanName.text = tempClanName;
			battleItemScript.clanIconSprite.spriteName = UIClanContent.GetFlagSpriteName(tempClanSymbol);
		}
		else
		{
			battleItemScript.clanInfo.gameObject.SetActive(false);
		}
		
		System.DateTime currentTime = SFSConnector.GetCurrentServerTime();
		// If the conversion yields null, .Value throws InvalidOperationException. One second is
		// added to the whole elapsed seconds, so a record stamped at the current server time shows
		// 1 second.
		System.DateTime createTime = Utils.ConvertStringToTime(datas.GetString("serverTime")).Value;
		int numberOfSecondsElapsed = (int)currentTime.Subtract(createTime).TotalSeconds + 1;
		
		battleItemScript.createTimeLabel.text = Utils.GetChatTime(numberOfSecondsElapsed);

		battleItemScript.unitsTable = battleItemScript.unitsTable;
		
		battleItemScript.unitScrollView.ResetPosition();
		
		// units is indexed by unit slot, and only slots with a positive count get an item.
		// unitLevel is read at the same index, so it must reach every such slot.
		if(datas.GetIntArray("units") != null)
		{
			units = datas.GetIntArray("units");
			unitLevel = datas.GetIntArray("unitLevel");
			battleItemScript.unitsTable.ClearChildren();
			
			for(int i=0; i<units.Length; i++)
			{
				if(units[i] > 0)
				{
					// Each item is taken from the pool and named from the sort characters of its
					// slot's unitListOrder entry. Any existing UIDragScrollView is destroyed
					// before a fresh one is added, and the item is then parented under unitsTable.
					usedUnit = MyPoolManager.Spawn("UsedUnitItem");
					usedUnit.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[i]);
					usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
					if(usedUnit.gameObject.GetComponent<UIDragScrollView>() != null) GameObject.DestroyImmediate(usedUnit.gameObject.GetComponent<UIDragScrollView>());
					usedUnit.gameObject.AddComponent<UIDragScrollView>();
					NGUITools.AddChildNoInstantiate(battleItemScript.unitsTable.gameObject, usedUnit.gameObject);
					
					usedUnit.localRotation = Quaternion.Euler(0, 0, 180);
					usedUnit.localPosition = new Vector3(40, 0, 0);
					// Slot 13 shows the flag for userClanSymbol when userClanId is set, and the
					// RallyPoint sprite otherwise. It never shows a count, stars or a level.
					if(i == 13)
					{
						if(!string.IsNullOrEmpty(datas.GetString("userClanId")))
						{
							usedUnitScript.clanIcon.gameObject.SetActive(true);
							usedUnitScript.unitIcon.gameObject.SetActive(false);
							usedUnitScript.clanIcon.spriteName = UIClanContent.GetFlagSpriteName(clanUnitSymbol);
						}
						else
						{
							usedUnitScript.clanIcon.gameObject.SetActive(false);
							usedUnitScript.unitIcon.gameObject.SetActive(true);
							usedUnitScript.unitIcon.spriteName = "RallyPoint";
						}
					}
					else
					{
						usedUnitScript.clanIcon.gameObject.SetActive(false);
						usedUnitScript.unitIcon.gameObject.SetActive(true);
						// Slots with no entry in unitSpriteNames fall back to the troop capacity
						// icon.
						if(SoldierReference.unitSpriteNames.ContainsKey(i))
						{
							usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[i];
						}
						else
						{
							usedUnitScript.unitIcon.spriteName = "Icon_TroopCapacity";
						}
					}
					
					// Slots 14 and 15 show a level number in place of the count and stars.
					if(i == 14 || i == 15)
					{
						usedUnitScript.unitNum.gameObject.SetActive(false);
						usedUnitScript.stars.gameObject.SetActive(false);
						usedUnitScript.unitLevel.transform.parent.gameObject.SetActive(true);
						usedUnitScript.unitLevel.text = unitLevel[i].ToString();
					}
					else if(i == 13)
					{
						usedUnitScript.unitNum.gameObject.SetActive(false);
						usedUnitScript.stars.gameObject.SetActive(false);
						usedUnitScript.unitLevel.transform.parent.gameObject.SetActive(false);
					}
					else
					{
						usedUnitScript.unitLevel.transform.parent.gameObject.SetActive(false);
						usedUnitScript.unitNum.gameObject.SetActive(true);
						usedUnitScript.unitNum.text = "x" + units[i];
						usedUnitScript.stars.gameObject.SetActive(true);
						// This loop never toggles the last star child. With 6 children and level
						// 3, children 0 to 2 are shown and 3 and 4 are hidden.
						for(int j=0; j<usedUnitScript.stars.childCount-1; j++)
						{
							if(j < unitLevel[i])
							{
								NGUITools.SetActive(usedUnitScript.stars.GetChild(j).gameObject, true);
							}
							else
							{
								NGUITools.SetActive(usedUnitScript.stars.GetChild(j).gameObject, false);
							}
						}
					}
				}
			}
			
			battleItemScript.unitsTable.Reposition();
			
			// Scrolling is enabled only when the table holds more than 11 items; with 11 or fewer
			// the view stays fixed.
			battleItemScript.unitScrollView.enabled = battleItemScript.unitsTable.children.Count > 11 ? true : false;
		}
	}
	
#endregion
}
