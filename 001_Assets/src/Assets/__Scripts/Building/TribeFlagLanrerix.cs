/*
 * Adds no behaviour of its own; everything comes from BuildingPrefab.
 */
using UnityEngine;

public class TribeFlagLanrerix : BuildingPrefab
{
}
