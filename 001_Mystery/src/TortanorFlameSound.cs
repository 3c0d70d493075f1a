/*
 * Feeds two parameters to the heavy audio object every frame: how far the first managed flame
 * moved since the last frame, and how many channel groups are fully active. The component follows
 * the flame by copying its position onto itself, so its own old position serves as the previous
 * flame position.
 */
using System.Collections.Generic;
using UnityEngine;

public class TortanorFlameSound : MonoBehaviour {
  public TortanorFlameManager flameManager;
  public TortanorModel tortanorModel;
  public Hv_horizons_tortanor_noise_AudioLib heavy;

  private Vector3 previousPosition;
  private bool hasFlame;

  private List<List<int>> channelGroupings;

  private int ActivatedControlCount() {
    int output = 0;
    for (int i = 0; i < channelGroupings.Count; i++) {
      List<int> group = channelGroupings[i];
      bool isActivated = true;
      for (int j = 0; j < group.Count; j++) {
        // A group counts only when every channel in it is nonzero. With channel 8 on and 9 off,
        // that pair is not counted. The result ranges from 0 to 12.
        if (tortanorModel.channels[group[j]].Value == 0) {
          isActivated = false;
          break;
        }
      }
      if (isActivated) {
        output++;
      }
    }
    return output;
  }

  void Start() {
    channelGroupings = new List<List<int>>() {
      new List<int>(){0},
      new List<int>(){1},
      new List<int>(){2},
      new List<int>(){3},
      new List<int>(){4},
      new List<int>(){5},
      new List<int>(){6},
      new List<int>(){7},
      new List<int>(){8,9},
      new List<int>(){10,11},
      new List<int>(){12,13},
      new List<int>(){14}
    };
  }

  // Update is called once per frame
  void Update () {
    float distance = 0;
    if (flameManager.flames.Count == 0) {
      if (hasFlame) {
        hasFlame = false;
      }
    } else {
      Vector3 currentPosition = flameManager.flames[0].transform.position;
      previousPosition = gameObject.transform.position;
      if (!hasFlame) {
        hasFlame = true;
        // On the first frame with a flame, the previous position equals the current one, so no
        // jump is reported.
        previousPosition = currentPosition;
      }
      gameObject.transform.position = currentPosition;
      distance = Vector3.Distance(currentPosition, previousPosition);
    }
    heavy.SetFloatParameter(Hv_horizons_tortanor_noise_AudioLib.Parameter.FlameDistance, distance);
    int numActivatedControls = ActivatedControlCount();
    heavy.SetFloatParameter(Hv_horizons_tortanor_noise_AudioLib.Parameter.NumActivatedControls, numActivatedControls);
  }
}
