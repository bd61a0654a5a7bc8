/*
 * Communication center building that keeps BuildingPrefab's behaviour unchanged and adds no
 * members.
 */
using UnityEngine;

public class CommunicationCenterPrefab : BuildingPrefab
{
}
