/*
 * Training ground prefab with nothing added, used for the advanced ground.
 */
using UnityEngine;

public class AdvancedTrainingGroundPrefab : TrainingGroundPrefab {
}
