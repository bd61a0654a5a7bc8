using UnityEngine;

public class BuildingShadow : MonoBehaviour {
      
	// Use this for initialization
	void Start ()
	{
          
	}
    
	// Update is called once per frame
	void Update ()
	{
          
	}
}
