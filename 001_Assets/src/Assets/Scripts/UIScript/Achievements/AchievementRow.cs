/*
 * Shows one achievement as a row in a scrolling list. Init must run first: it attaches the row to
 * the scroll view, stores the parent that receives claim messages, and sets the title font size.
 * UpdateRowData fills the labels from an AchievementData. Its state value picks which panel is
 * visible: 0 shows the progress bar, 1 shows the claim button, and any other value shows the
 * finish panel. Three stars are then filled from a count that FinishedAchievementLevel works out.
 * The parameterless overload redraws the row from the data it stored last time.
 */
using UnityEngine;

public class AchievementRow : MonoBehaviour 
{
	
	public UIDragCamera dragCamera;
	public UILocalize achieveTitleLabel;
	public UILabel titleLabel;
	public StringProcessor achieveDesLabel;
	public UILabel profile_lblAchieveDes;
	public UILabel currentPass;
	public UILabel rewardGem;
	public UILabel rewardExp;
	public UISlider progressBar;
	public UISprite[] stars;
	public GameObject barPanel;
	public UIButtonMessage claimRewardMsg;
	
	public GameObject finishPanel;
	public UILabel lblFinishInfo;
	public UIDragScrollView dragScrollView;
	
	private AchievementData rowData;
	public int type;
	private GameObject parent;
	
	public void Init(UIScrollView scrollView, GameObject parent)
	{
		this.dragScrollView.scrollView = scrollView;
		this.parent = parent;
		
		// Language code 1 gets a 40-point title, and every other code gets 50.
		if(Localization.GetLanguageCode() != 1)
			titleLabel.fontSize = 50;
		else
			titleLabel.fontSize = 40;
	}

	public void UpdateRowData()
	{
		// This needs an earlier call with data, because rowData is only assigned in the overload
		// below.
		UpdateRowData(this.rowData);
	}
	
	public void UpdateRowData(AchievementData data)
	{
		rowData = data;
		type = data.type; 

		achieveTitleLabel.SetText("Achivements_"+rowData.name+"_Name");
		// The "quantity" variable is registered just before the description string is processed,
		// formatted with group separators ("N0").
		UIVariables.AddVar("quantity",rowData.reqQuantity.ToString("N0"));
		achieveDesLabel.ProcessString("Achivements_"+rowData.name+"_Description_"+rowData.level);
		
		rewardGem.text = rowData.gemReward.ToString();
		rewardExp.text = rowData.expReward.ToString();
		
		if(rowData.state == 0)
		{
			NGUITools.SetActive(finishPanel, false);
			NGUITools.SetActive(claimRewardMsg.gameObject, false);
			NGUITools.SetActive(barPanel, true);
			
			// The progress text and bar both come from quantity measured against reqQuantity for
			// the current level.
			currentPass.text = Utils.GetCorrectString(rowData.quantity.ToString("N0"), rowData.reqQuantity.ToString("N0"));
			progressBar.sliderValue = Utils.GetBarWidth(rowData.quantity, rowData.reqQuantity);
		}
		else if(rowData.state == 1)
		{
			NGUITools.SetActive(finishPanel, false);
			NGUITools.SetActive(claimRewardMsg.gameObject, true);
			NGUITools.SetActive(barPanel, false);
			
			// The parent stored by Init becomes the message target, and the row's achievement type
			// is passed as the single argument to ClaimReward.
			claimRewardMsg.target = parent;
			claimRewardMsg.functionName = "ClaimReward";
			claimRewardMsg.inputParams = new object[]{type};
		}
		else
		{
			// show finish state
			NGUITools.SetActive(finishPanel, true);
			NGUITools.SetActive(claimRewardMsg.gameObject, false);
			NGUITools.SetActive(barPanel, false);
		}

		
		int LevelFinishedQuest;

		// A claimed third level forces all three stars full, whatever the count below would give.
		if (rowData.level == 3 && rowData.state == 2)	//ketika achievment level 3 sudah terclaim, stars harus penuh
		{
			LevelFinishedQuest = 3;
		}
		else
		{
		
		LevelFinishedQuest = FinishedAchievementLevel(rowData.type, rowData.quantity, rowData.level, rowData.state);}
	
	
		
		// The first LevelFinishedQuest stars are full and the rest are empty. For example, 2 gives
		// stars 0 and 1 full and star 2 empty.
		for(int i=0; i<3; i++)
		{
			if(i < LevelFinishedQuest)
			{	
				stars[i].spriteName = "Achievements_StarMed_Full";	
			}
			else
			{
				stars[i].spriteName = "Achievements_StarMed_Empty";
			}
		}
	}
	

	/// <summary>
	/// Counts from 0 to 3 how many levels are reached. For most types it checks quantity against
	/// reqQuantity for levels 1, 2 and 3 in order and stops at the first miss. For example,
	/// requirements of 10/50/100 with a quantity of 60 return 2. Type 4 instead tests unlock flags,
	/// and type 17 works from level and state.
	/// </summary>
	private int FinishedAchievementLevel(int aType, int quantity, int level, int state)
	{		
		int currentLevelQuest = 1;		//default level nya 1, untuk bintang yang terisi
		int _tempFinishedQuest = 0;	//jumlah bintang yang terisi
		AchievementReference currAchieve = AchievementReference.Get(aType, currentLevelQuest);
		if(aType != 4 && aType != 17)
		{
			if (quantity >= currAchieve.reqQuantity && currentLevelQuest + 1 <= 3)
			{
				currentLevelQuest++;
				_tempFinishedQuest++;
				currAchieve = AchievementReference.Get(aType, currentLevelQuest);
				if (quantity >= currAchieve.reqQuantity && currentLevelQuest + 1 <= 3)
				{
					currentLevelQuest++;
					_tempFinishedQuest++;
					currAchieve = AchievementReference.Get(aType, currentLevelQuest);
					if (quantity >= currAchieve.reqQuantity)
					{
						currentLevelQuest++;
						_tempFinishedQuest++;
					}
				}
			}
		}
		else if(aType == 4)
		{
			// currentLevelQuest-1 walks unlockUnits at indices 0, 1 and 2, one per level.
			if(UIAchievements.IsUnlocked((int)UIAchievements.unlockUnits[currentLevelQuest-1]) && currentLevelQuest+1 <= 3)
			{
				currentLevelQuest++;
				_tempFinishedQuest++;
				currAchieve = AchievementReference.Get(aType, currentLevelQuest);
				if(UIAchievements.IsUnlocked((int)UIAchievements.unlockUnits[currentLevelQuest-1]) && currentLevelQuest+1 <= 3)
				{
					currentLevelQuest++;
					_tempFinishedQuest++;
					currAchieve = AchievementReference.Get(aType, currentLevelQuest);
					if(UIAchievements.IsUnlocked((int)UIAchievements.unlockUnits[currentLevelQuest-1]))
					{
						currentLevelQuest++;
						_tempFinishedQuest++;
					}
				}
			}
		}
		else if(aType == 17)
		{
			// An in-progress type-17 row counts only the levels before it, so level 2 in state 0
			// gives 1. Any other state counts its own level as well.
			if (state == 0)
			{
				_tempFinishedQuest = level - 1;
			}
			else
			{
				_tempFinishedQuest = level;
			}
			
		}
		
		return _tempFinishedQuest;
	}
}
