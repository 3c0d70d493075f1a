/*
 * Holds a reference to an Animation; Start and Update do nothing.
 */
using UnityEngine;

public class BonoboAnimatable : MonoBehaviour 
{
    public Animation anim;

	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}
}
