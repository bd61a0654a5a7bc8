// The sand-glass loading sign on the clouds between screens (UIClouds/Camera/Anchor/Panel/LoadingSand).
using UnityEngine;

public class LoadingSand : MonoBehaviour
{
}
