/*
 * Node of the synapse graph that shows materialFired while any of its non-null edges is fired, and
 * materialIdle otherwise. It can also report whether an edge joins it to another node, and it adds
 * edges without duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuSynapse : MonoBehaviour {

	public List<MenuSynapseEdge> edges;

	public Material materialIdle;
	public Material materialFired;

	private MeshRenderer mRenderer;

	private bool lastFired;

	void Awake() {
		mRenderer = GetComponent<MeshRenderer>();
	}

	void Update() {
		bool anyFiredNow = false;
		for(int i = 0; i < edges.Count; i++) {
			if(edges[i] == null)
				continue;
			if(edges[i].IsFired) {
				anyFiredNow = true;
				break;
			}
		}

		// XOR is true only when the state flips, so sharedMaterial is assigned on transitions, not
		// every frame.
		if(lastFired ^ anyFiredNow) { // if changed
			mRenderer.sharedMaterial = anyFiredNow ? materialFired : materialIdle;
			lastFired = anyFiredNow;
		}
	}

	public bool HasEdge(MenuSynapse other) {
		for(int i = 0; i < edges.Count; i++) {
			MenuSynapseEdge edge = edges[i];
			if(this == edge.nodeA && edge.nodeB == other) {
				return true;
			} else if(this == edge.nodeB && edge.nodeA == other) {
				return true;
			}
		}

		return false;
	}

	public void AddEdge(MenuSynapseEdge edge) {
		if(!edges.Contains(edge))
			edges.Add(edge);
	}
}
