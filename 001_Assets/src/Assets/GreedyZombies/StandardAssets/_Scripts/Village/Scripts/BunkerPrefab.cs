/*
 * Bunker building prefab that adds nothing to BuildingPrefab's behavior.
 */
using UnityEngine;

public class BunkerPrefab : BuildingPrefab
{
}
