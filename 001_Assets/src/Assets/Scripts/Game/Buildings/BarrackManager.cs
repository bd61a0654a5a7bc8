/*
 * Keeps the set of barracks and drives their troop training from server time. Init must set
 * Instance first. Finished units gathered through AddFinishedUnit are settled once in SubStart,
 * earliest first. Each unit either goes into free army camp space or pauses its barrack. SubStart
 * then has every barrack take off passed time and start work, and it begins a 0.1-second repeating
 * UpdateBarracks. That tick hands each active barrack the server milliseconds since the last tick.
 * TrainingUnitData keeps its quantity XORed with UnitTrainingManager.random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public class BarrackManager : MonoBehaviour {
		public List<BaseBarrack> listBarracks = new List<BaseBarrack>();
		public static BarrackManager Instance { get; private set; }
		
		private List<UnitQueue> finishedQueue = new List<UnitQueue>();
		
		#region Main
		public void Init()
		{
			Instance = this;
		}
		
		public void AddFinishedUnit(int type, int quantity, int housingSpace, System.DateTime finishedTime, BaseBarrack barrack)
		{
			finishedQueue.Add(new UnitQueue(type, quantity, housingSpace, finishedTime, barrack));
		}
		
		public void SubStart()
		{
			for (int i = 0; i < listBarracks.Count; i++){
				listBarracks[i].CheckUnitOnReload();	
			}
			
			if (finishedQueue.Count > 0){
				// Earlier finish times claim camp space first, so when space runs out the later
				// units are the ones that pause their barracks.
				finishedQueue.Sort((UnitQueue x, UnitQueue y) => { return x.finishedTime.CompareTo(y.finishedTime); } );
				
				for (int i = 0; i < finishedQueue.Count; i++){
					
					// Once a barrack is paused, its later queued units also take the else branch,
					// since isPause is checked here.
					if (Director.Instance.CurrentScreen.FreeArmyCampSpace() >= finishedQueue[i].housingSpace
						&& !finishedQueue[i].barrack.isPause)
					{
						finishedQueue[i].barrack.isFirstUnit = false;
						finishedQueue[i].barrack.AddFinishedUnit();
					}
					else
					{
						// The isFirstUnit flag lets SubtractFirstUnitTime run at most once per
						// barrack, even when several of its units fail.
						if (finishedQueue[i].barrack.isFirstUnit)
						{
							finishedQueue[i].barrack.isFirstUnit = false;
							finishedQueue[i].barrack.SubtractFirstUnitTime();
						}
						finishedQueue[i].barrack.IsPause = true;
					}
				}
				
				// The queue is emptied so that a later SubStart does not settle these units again.
				finishedQueue.Clear();
			}
			
			for (int i = 0; i < listBarracks.Count; i++){
				listBarracks[i].SubtractPassedTime();
				
				listBarracks[i].StartBarrackWork();
			}
			
			// This sets the baseline for the first delta; InvokeRepeating's first call comes with
			// no delay.
			tempNetworkTime = SFSConnector.GetCurrentServerTime();
			InvokeRepeating("UpdateBarracks", 0f, 0.1f);
		}
		
		public void AddBarrack(BaseBarrack aBarrack)
		{
			bool added = false;

			for (int i = 0; i < listBarracks.Count; i++) {

				// Barracks are compared by reference, so adding the same barrack twice leaves one
				// entry.
				if (listBarracks[i] == aBarrack) {
					added = true;
				}

			}

			if (!added)
				listBarracks.Add (aBarrack);
		}
		
		int tempCount;
		DateTime tempNetworkTime;

		private void UpdateBarracks()
		{
			// While the tick skips, tempNetworkTime is not refreshed, so the first tick that runs
			// again passes on the whole skipped time.
			if (Global.isOnGameScreen && !Global.isViewingOther && !Global.loadingOpponent && !FightScreen.isReplay)
			{	
				
				tempCount = 0;
				while (tempCount < listBarracks.Count)
				{
					if (listBarracks[tempCount].IsTraining && !listBarracks[tempCount].isPause && !listBarracks[tempCount].IsInConstruction) {
						// The elapsed time is clamped at zero if server time steps back; e.g.
						// ticks 100 ms apart pass 100.
						listBarracks[tempCount].UpdateTrainingTime(Mathf.Max(0, (int)SFSConnector.GetCurrentServerTime().Subtract(tempNetworkTime).TotalMilliseconds));
					}
					tempCount++;
				}
				
				tempNetworkTime = SFSConnector.GetCurrentServerTime();
			}
		}

		#endregion
		
		void OnDestroy()
		{
			CancelInvoke("UpdateBarracks");
		}
		
		public struct UnitQueue
		{
			private int mType;
			private int mQuantity;
			private DateTime mFinishedTime;
			private BaseBarrack mBarrack;
			private int mHousingSpace;
			
			public UnitQueue(int mType, int mQuantity, int mHousingSpace, DateTime mFinishedTime, BaseBarrack mBarrack) : this() {
				this.type = mType;
				this.quantity = mQuantity;
				this.finishedTime = mFinishedTime;
				this.barrack = mBarrack;
				this.housingSpace = mHousingSpace;
			}
			
			public int type {
				get { return this.mType; }
				set { this.mType = value; }
			}
			public int quantity 
			{
				get { return this.mQuantity; }
				set { this.mQuantity = value; }
			}
			public DateTime finishedTime {
				get { return this.mFinishedTime; }
				set { this.mFinishedTime = value; }
			}
			public BaseBarrack barrack {
				get { return this.mBarrack; }
				set { this.mBarrack = value; }
			}
			public int housingSpace {
				get { return this.mHousingSpace; }
				set { this.mHousingSpace = value; }
			}
			
		}
	}

[System.Serializable]
public class TrainingUnitData
{	
	public SoldierLevelReference unitLevelRef;
	private int mQuantity;
	
	public int quantity
	{
		// Setting 3 with random 5 stores 6, and reading gives 6^5 = 3, as long as random stays the
		// same between set and get.
		get { return mQuantity ^ UnitTrainingManager.random; }
		set { mQuantity = value ^ UnitTrainingManager.random; }
	}
	
	public TrainingUnitData(SoldierLevelReference aUnitLevelRef, int aQuantity)
	{
		unitLevelRef = aUnitLevelRef;
		quantity = aQuantity;
	}
}
