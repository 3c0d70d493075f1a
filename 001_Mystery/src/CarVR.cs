/*
 * Defines two serializable groups for tunnel control. CarTunnelControlGroup ties a tunnel
 * GameObject to its CarParticleTunnel or TunnelTexture and to its LFO and envelope components,
 * alongside Tgt values and base radii. HyperspaceControlGroup does the same for a CarHyperspace
 * and its angle LFO. Because both are [Serializable], they can be edited and saved as fields of a
 * Unity component.
 */
using System;

using UnityEngine;
using Vector3 = UnityEngine.Vector3;

using DG.Tweening;
using UnityEngine.Rendering;

[Serializable]
public class CarTunnelControlGroup
{
    // we need a GO in or GOs in the scene to represent these
    public GameObject tunnelGO;
    public bool isParticleTunnel;
    public CarParticleTunnel tunnel;
    public TunnelTexture tunnelTex;
    public CarLFO blendLFO;
    public CarSimpleEnv pSizeEnv;
    public CarLFO radiusXLFO;
    public CarLFO radiusYLFO;
    public float alphaTgt;
    public float blendTgt;
    public float radiusXTgt;
    public float radiusYTgt;
    public float baseTunnelRadiusX;
    public float baseTunnelRadiusY;
    public float fogFractTgt;
    public int everyOtherTgt;
    public float offsetTgt;
    public float displacementTgt;
    public float normalFeatherTgt;
    public float particleRadiusTgt;
    public float particleScaleTgt;
    public float linenessTgt;

    public float angleOffsetTgt;
    public float angleSpeedTgt;
    public float sidesTgt;
    public float lengthTgt;
    public float speedTgt;

    /// <summary>
    /// transitionProgress is a plain float stored next to the Tgt values. Nothing in these classes
    /// updates it.
    /// </summary>
    public float transitionProgress;
}

[Serializable]
public class HyperspaceControlGroup
{
    // we need a GO in or GOs in the scene to represent these
    public GameObject tunnelGO;
    public CarHyperspace hyperspace;
    public CarLFO angleLFO;
    public float radiusTgt;
    public float radiusSpreadTgt;
    public float widthTgt;
    public float angleTgt;
    public float angleSpreadTgt;
    public float lengthTgt;
    public float tunnelLengthTgt;
    public float speedTgt;
    public float alphaTgt;
    public float blendTgt;
    public float fogFractTgt;
    public int everyOtherTgt;

    public float transitionProgress;
}
