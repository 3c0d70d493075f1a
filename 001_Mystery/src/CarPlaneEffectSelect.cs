/*
 * Holds a list of plane objects and adds no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CarPlaneEffectSelect : MonoBehaviour {

	public List<GameObject> planes;

	void Start () {
		
	}

	void Update () {
		
	}


}
