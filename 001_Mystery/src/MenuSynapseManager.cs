/*
 * Decides which synapse edges fire, based on a 0..1 intensity. Below sweepCrossover it can keep a
 * curve-derived share of random edges firing. At or above it, it sweeps fire through the edges in
 * depth order, over and over. Edges come from children in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Random = UnityEngine.Random;

public class MenuSynapseManager : MonoBehaviour {

	[Range(0f, 1f)]
	public float intensity;
	public AnimationCurve intensityCurve;
	public float sweepDuration;
	public float sweepPause;
	public bool doRandom;

	public float sweepCrossover;

	List<MenuSynapse> synapses;
	List<MenuSynapseEdge> edges, edgeCooledBucket, edgeFiredBucket;

	List<MenuSynapseEdge> edgeByDepth;

	Coroutine sweep;

	[InspectorButton("Sweep")]
	public bool debugSweep;

	int CompareSynapseByZ(MenuSynapseEdge a, MenuSynapseEdge b) {
		if(a.transform.position.z > b.transform.position.z) 
			return 1;
		return -1;
	}

	// Use this for initialization
	void Start () {
		synapses = new List<MenuSynapse>(GetComponentsInChildren<MenuSynapse>());
		edges = new List<MenuSynapseEdge>(GetComponentsInChildren<MenuSynapseEdge>());
		edgeCooledBucket = new List<MenuSynapseEdge>(edges);
		edgeFiredBucket = new List<MenuSynapseEdge>(edges.Count);

		edgeByDepth = edges
			.OrderBy(e => e.transform.position.z)
			.ToList();
	}
	
	// Update is called once per frame
	void Update () {
		float val = intensityCurve.Evaluate(intensity);

		if(intensity < sweepCrossover) {
			if(doRandom) {
				// Walks backwards so RemoveAt does not shift entries still to be checked. Edges
				// that have finished firing go back to the cooled pool.
				for(int i = edgeFiredBucket.LastIndex(); i > -1; i--) {
					if(!edgeFiredBucket[i].IsFired) {
						edgeCooledBucket.Add(edgeFiredBucket[i]);
						edgeFiredBucket.RemoveAt(i);
					}
				}

				// With val 0.3 and 25 edges, floor(7.5) = 7 edges are kept firing. Each refill
				// picks a random cooled edge.
				int numToFire = Mathf.FloorToInt(val * edges.Count);

				while(edgeFiredBucket.Count < numToFire) {
					MenuSynapseEdge toFire = edgeCooledBucket[Random.Range(0, edgeCooledBucket.Count)];
					edgeCooledBucket.Remove(toFire);
					edgeFiredBucket.Add(toFire);

					toFire.Fire();
				}
			}

			if(sweep != null) {
				// Stops only the repeating pattern. Sweeps it already started are separate
				// coroutines and run to their end.
				StopCoroutine(sweep);
				sweep = null;
			}
		} else {
			if(sweep == null) {
				Sweep();
			}
		}
	}

	void Sweep() {
		sweep = StartCoroutine(RunSweepPattern());
	}

	IEnumerator RunSweepPattern() {
		// A sweep starts every sweepPause seconds whether or not the last one has ended, so sweeps
		// overlap when sweepPause < sweepDuration.
		while(true) {
			StartCoroutine(RunSweep());
			yield return new WaitForSeconds(sweepPause);
		}
	}
	
	IEnumerator RunSweep() {
		List<MenuSynapseEdge> edges = edgeByDepth;
		float startZ = edges.First().transform.position.z;
		float endZ = edges.Last().transform.position.z;

		float t = 0f;
		float startTime = Time.time;
		float posZ = startZ;
		float lastT = 0.5f;
		while(t < 1f) {
			t += Time.deltaTime / sweepDuration;
			t = Mathf.Clamp01(t);

			float offsetT = t + 0.5f;
			if(offsetT >= 1f) {
				offsetT -= 1f;
			}

			// Fires each index after prev up to current. With 10 edges, moving from 0.9 to 0.1
			// gives prev 9 and current 11, which fires edges 0 and 1. A whole sweep starts and
			// ends at index 5, so each edge fires once.
			int prev = Mathf.RoundToInt(lastT * edges.Count);
			int current = Mathf.RoundToInt(offsetT * edges.Count);

			// Past the wrap the count goes on from the end, so the first edges fire too.
			if(current < prev) {
				current += edges.Count;
			}

			for(int i = prev + 1; i <= current; i++) {
				edges[i % edges.Count].Fire();
			}

			lastT = offsetT;

			yield return null;
		}
	}
}
