/*
 * Keeps LIGHT_COUNT lights spread in z between back and front, scrolling them toward back by the
 * main speed each frame. When a light passes back, it wraps to the front with fresh random x, y
 * and colour. PulseRandomLight raises one light's target pulse, which decays by dissipation and is
 * eased toward by pulseSmoothing. Each light's output colour is a base white plus its colour times
 * the pulse, faded near both ends of the range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BonoboUnderwaterLights : MonoBehaviour {

    public class UnderwaterLight
    {
        public BonoboLights.Light light;
        public Vector3 position;
        public Color color;
        public float targetPulseIntensity;
        public float pulseIntensity;

        public UnderwaterLight(Vector3 position_, Color color_)
        {
            light = new BonoboLights.Light(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
            position = position_;
            color = color_;
        }
        
    }

    static private int LIGHT_COUNT = 4;

    public BonoboMain main;

    public float top;
    public float bottom;
    public float left;
    public float right;
    public float front;
    public float back;
    public float fadeFraction;
    public BonoboLights lightManager;
    public Color lightColor = new Color(0.2f, 0.6f, 0.9f);
    public float pulseIntensity;
    [Range(0.0f, 1.0f)]
    public float pulseSmoothing;
    [Range(0.0f, 1.0f)]
    public float dissipation;
    public bool lightsSpawnAtCameraY;

    public float baseIntensity;

    public bool lightPulseEnabled = true;

    [InspectorButton("UpdateStageColours")]
    public bool doUpdateStageColours;

    public List<UnderwaterLight> underwaterLights = new List<UnderwaterLight>();

    public void PulseRandomLight() {
        if (!lightPulseEnabled)
        {
            return;
        }
        if (underwaterLights.Count > 0)
        {
            var light = underwaterLights[UnityEngine.Random.Range(0, underwaterLights.Count)];
            // Pulses add up, so repeated calls on one light stack before they decay.
            light.targetPulseIntensity += pulseIntensity;
        }
    }

    private void SpawnLight()
    {

    }

    // Use this for initialization
    void Start () {
        for ( int i = 0; i < LIGHT_COUNT; i++)
        {
            var x = UnityEngine.Random.Range(left, right);
            var y = UnityEngine.Random.Range(bottom, top);
            // Evenly spaced start depths: with 4 lights, they sit at 0, 0.25, 0.5 and 0.75 of the
            // way from back to front.
            var z = back + (((float)i) / LIGHT_COUNT) * (front - back);
            var color = lightManager.getColor(underwaterLights.Count);

            underwaterLights.Add(new UnderwaterLight(new Vector3(x, y, z), color));
        }

    }

    public void UpdateStageColours()
    {
        var index = 0;
        foreach ( var light in underwaterLights )
        {
            light.color = lightManager.getColor(index);
            index++;
        }
    }

    // Update is called once per frame
    void Update()
    {
        var index = 0;
        foreach ( var light in underwaterLights)
        {
            light.position.z -= main.GetSpeed();
            if ( light.position.z < back )
            {
                if (lightsSpawnAtCameraY) {

                    var fullHeight = Mathf.Abs(bottom - top);
                    light.position.y = Camera.main.transform.position.y + UnityEngine.Random.Range(-fullHeight / 2, fullHeight / 2); 
                }
                else
                {
                    light.position.y = UnityEngine.Random.Range(bottom, top);
                }
                light.color = lightManager.getColor(index);
                // Adding the full depth keeps any overshoot, so a light at back - 0.3 reappears at
                // front - 0.3.
                light.position.z += (front - back);
                var x = UnityEngine.Random.Range(left, right);
                light.position.x = x; 
                
            }

            if (lightPulseEnabled)
            {
                // With dissipation 0.9, a target of 1 drops to 0.9 and then 0.81, and the pulse
                // eases toward it by pulseSmoothing each frame.
                light.targetPulseIntensity *= dissipation;
                light.pulseIntensity = Mathf.Lerp(light.pulseIntensity, light.targetPulseIntensity, pulseSmoothing);
            }
            else
            {
                // With pulsing off, every light holds a fixed pulse of 0.2.
                light.pulseIntensity = 0.2f;
            }

           
            // The fade is 0 at front and back, and 1 once the light is fadeFraction of the depth
            // inside both ends; with depth 100 and fraction 0.1, full strength spans back + 10 to
            // front - 10.
            var distanceIntensity = MathfUtils.Smoothstep(front, front - fadeFraction * (front - back), light.position.z) *
                MathfUtils.Smoothstep(back, back + fadeFraction *(front - back), light.position.z);

            light.light.position = light.position;
            light.light.color = ((Vector3.one * baseIntensity) + new Vector3(light.color.r, light.color.g, light.color.b) * light.pulseIntensity) * distanceIntensity;

            index++;
        }
    }
}
