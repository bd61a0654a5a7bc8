/*
 * Keeps one ShadowReceiver per shadow type in the shadows list and publishes itself as the static
 * Instance in Awake. It routes client registration, removal and depth queries to the receiver
 * whose type matches. Awake initializes every receiver, and LateUpdate updates each one per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShadowManager : MonoBehaviour {
	public enum Type{
		UnitShadow,
		BuildingGround,
		BuildingShadow,
		ObstacleSprite,
		Total
	}
	public static ShadowManager Instance = null;
	public List<ShadowReceiver> shadows = null;
	private ShadowReceiver receiver;
	
	public void Awake() {
		Instance = this;	
		int totalTypes = shadows.Count;
		transform.position = Vector3.zero;
		for (int i = 0; i < totalTypes; i++) {
			shadows[i].Init();
		}
	}
	
	/// <summary>
	/// Get and Add calls use the first receiver of a matching type and return 0 when none matches.
	/// </summary>
	public float GetDepth(Type type){
		int totalTypes = shadows.Count;
		for (int i = 0; i < totalTypes; i ++) {
			if (shadows [i].type == type) {
				return shadows [i].GetDepth ();
			}
		}
		return 0;
	}
	
	public int AddShadow(Type type, ShadowClient client) {
		int totalTypes = shadows.Count;
		for (int i = 0; i < totalTypes; i ++) {
			if (shadows[i].type == type) {
				return shadows[i].AddShadow(client);
			}
		}
		return 0;
	}
	
	public void RemoveShadow(Type type, ShadowClient client) {
		int totalTypes = shadows.Count;
		for (int i = 0; i < totalTypes; i ++) {
			// Removal reaches every receiver of the type, not only the first.
			if (shadows[i].type == type) {
				shadows[i].RemoveShadow(client);
			}
		}
	}
	
	public int AddObstacle(Type type, ObstacleClient client) {
		int totalTypes = shadows.Count;
		for (int i = 0; i < totalTypes; i ++) {
			if (shadows[i].type == type) {
				return shadows[i].AddObstacle(client);
			}
		}
		return 0;
	}
	
	public void RemoveObstacle(Type type, ObstacleClient client) {
		int totalTypes = shadows.Count;
		for (int i = 0; i < totalTypes; i ++) {
			if (shadows[i].type == type) {
				shadows[i].RemoveObstacle(client);
				// The receiver updates right after an obstacle is removed instead of waiting for
				// LateUpdate.
				shadows[i].OnUpdate();
			}
		}
	}
	
	private void LateUpdate() {
		int totalTypes = shadows.Count;
		for (int i = 0; i < totalTypes; i ++) {
			shadows[i].OnUpdate();
		}
	}
}
