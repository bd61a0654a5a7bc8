/*
 * Uses BuildingPrefab's behaviour as is, adding or overriding nothing.
 */
using UnityEngine;

public class LaboratoryPrefab : BuildingPrefab
{
}
