/*
 * Keeps a fixed pool of portal triggers and flies one from startZ to endZ when incoming tick
 * messages approach each multiple of stageTriggerInterval while the manager is armed.
 * LaunchStageTrigger moves a trigger from availableStageTriggers to flyingStageTriggers. The paths
 * that end flights (tween end, a passed portal, Reset, DoEnd) hide triggers and return them to the
 * pool. Passing a portal disarms the manager and raises stageTriggered; Reset can rearm it. Update
 * scores each frame how well the steering target lines up with the portal height.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BonoboStageTriggerManager : MonoBehaviour
{
    /// <summary>
    /// Names are compared with the incoming message type string in OnHeavyMessage.
    /// </summary>
    public enum TickType
    {
        global_tick,
        jupiter_tick
    }

    public Action stageTriggered;
    public Action triggerFlying;

    public BonoboMain main;

    public GameObject stageTriggerPrefab;

    /// <summary>
    /// Triggers waiting to launch; flyingStageTriggers holds those in flight, and allStageTriggers
    /// every trigger, for colour changes.
    /// </summary>
    public List<BonoboStageTrigger> availableStageTriggers;
    public List<BonoboStageTrigger> flyingStageTriggers;
    public List<BonoboStageTrigger> allStageTriggers;

    public int triggerLibraryLength = 8;
    /// <summary>
    /// Ticks between launches; each launch comes flightTimeTicks / 2 ticks before a multiple of
    /// this.
    /// </summary>
    public int stageTriggerInterval = 256;
    public int currentStage = -1;

    public float startZ = 100;
    public float endZ = -100;

    public float startY = 3;

    public int flightTimeTicks = 16;
    public float flightTimeAdjustment = 0.5f;
    public float flightTimeSeconds = 256;

    public static float TEMPO = 117;

    BonoboStageTrigger lastTriggered;

    /// <summary>
    /// Which multiple of stageTriggerInterval OnHeavyMessage is waiting for next.
    /// </summary>
    public int loopNumber = 0;

    public TickType tickType = TickType.global_tick;

    public int currentTickValue = 0;
    public bool armed = false;

    [Range(0f, 1f)]
    public float cameraPortalAlignment = 0;
    public bool cameraPortalAligned = false;

    [InspectorButtonAttribute("LaunchStageTrigger")]
    public bool DoLaunchStageTrigger;


    // Use this for initialization
    void Start()
    {
        // Ticks are quarter beats. At 117 bpm, 16 ticks last 60 / 117 * 16 / 4 ≈ 2.05 s, and the
        // flight tween runs flightTimeAdjustment shorter, ≈ 1.55 s.
        flightTimeSeconds = (60 / TEMPO) * flightTimeTicks / 4;

        Vector3 startPosition = new Vector3(0, startY, startZ);
        BonoboLights lights = GameObject.FindObjectOfType<BonoboLights>();
        for (int i = 0; i < triggerLibraryLength; i++)
        {
            GameObject go = Instantiate(stageTriggerPrefab, startPosition, Quaternion.identity, transform);
            BonoboStageTrigger trigger = go.GetComponent<BonoboStageTrigger>();

            availableStageTriggers.Add(trigger);
            allStageTriggers.Add(trigger);

            // Pooled triggers wait at the launch point with zero scale until Show.
            trigger.transform.localScale = Vector3.zero;
        }
    }

    public void Reset(bool rearm = true)
    {
        loopNumber = 0;
        armed = rearm;
        for (int i = 0; i < flyingStageTriggers.Count; i++)
        {
            BonoboStageTrigger thisTrigger = flyingStageTriggers[i];

            // Only triggers launched for an earlier stage are burst and recycled. The list shrinks
            // only in the delayed callbacks, so this loop's indices stay valid.
            if (thisTrigger.isTriggerForStage < currentStage)
            {
                // Stops the flight tween so its completion cannot hide and recycle the portal
                // before the explosion's callback does.
                thisTrigger.transform.DOKill();
                thisTrigger.DoParticleExplosion(() =>
                {
                    thisTrigger.Hide(() =>
                    {
                        {
                            flyingStageTriggers.Remove(thisTrigger);

                            // Several paths can recycle the same trigger, so this check keeps it
                            // from entering the pool twice.
                            if (!availableStageTriggers.Contains(thisTrigger))
                            {
                                availableStageTriggers.Add(thisTrigger);
                            }
                        }

                    });
                });
            }

            thisTrigger.triggered -= OnPortalTriggered;
        }
    }

    public void DoEnd()
    {
        // Unlike Reset, this ends every flight regardless of stage.
        for (int i = 0; i < flyingStageTriggers.Count; i++)
        {
            BonoboStageTrigger thisTrigger = flyingStageTriggers[i];
            thisTrigger.transform.DOKill();
            thisTrigger.DoParticleExplosion(() =>
            {
                thisTrigger.Hide(() =>
                {
                    {
                        flyingStageTriggers.Remove(thisTrigger);

                        if (!availableStageTriggers.Contains(thisTrigger))
                        {
                            availableStageTriggers.Add(thisTrigger);
                        }
                    }

                });
            });
        }
    }

    public void LaunchStageTrigger()
    {
        Debug.Log("Launching stage trigger for stage " + main.currentState + " at y:" + startY + " on tick " + currentTickValue);
        Debug.Log("loopNumber = " + loopNumber);
        Debug.Log("stageTriggerInterval = " + stageTriggerInterval);
        // Nothing is launched when every trigger is already in flight.
        if (availableStageTriggers.Count > 0)
        {
            BonoboStageTrigger trigger = availableStageTriggers[0];
            availableStageTriggers.RemoveAt(0);
            trigger.armed = true;

            Vector3 startPosition = new Vector3(0, startY, startZ);
            trigger.transform.position = startPosition;

            Vector3 endPosition = new Vector3(0, startY, endZ);

            // The flight is linear. When it ends, the trigger is unsubscribed at once and returned
            // to the pool after Hide's 0.5 s shrink.
            trigger.transform.DOMove(endPosition, flightTimeSeconds - flightTimeAdjustment).SetEase(Ease.Linear).OnComplete(() =>
            {
                trigger.Hide(() =>
                {
                    {
                        flyingStageTriggers.Remove(trigger);

                        if (!availableStageTriggers.Contains(trigger))
                        {
                            availableStageTriggers.Add(trigger);
                        }
                    }

                });

             trigger.triggered -= OnPortalTriggered;
            });

            trigger.Show(() =>
            {
            });
            // Records the launching stage, which Reset compares with currentStage.
            trigger.isTriggerForStage = currentStage;

            flyingStageTriggers.Add(trigger);
            trigger.triggered += OnPortalTriggered;

            triggerFlying.Dispatch();

            lastTriggered = trigger;


        }
    }

    void OnPortalTriggered(BonoboStageTrigger trig)
    {

        loopNumber = 0;
        armed = false;

        stageTriggered.Dispatch();
        lastTriggered = trig;
        for (int i = 0; i < flyingStageTriggers.Count; i++)
        {
            BonoboStageTrigger thisTrigger = flyingStageTriggers[i];
            // The passed portal keeps flying and is recycled by its own flight tween. The others
            // shrink, and killing their move tween afterwards keeps its OnComplete from running.
            if (thisTrigger != trig)
            {
                thisTrigger.Hide(() =>
                {
                    thisTrigger.transform.DOKill();
                    flyingStageTriggers.Remove(thisTrigger);

                    if (!availableStageTriggers.Contains(thisTrigger))
                    {
                        availableStageTriggers.Add(thisTrigger);
                    }
                });
            }

            thisTrigger.triggered -= OnPortalTriggered;
        }
    }

    public float GetDistanceToNearestTrigger()
    {
        // Stays float.MaxValue when nothing is flying.
        float nearestDist = float.MaxValue;

        for (int i = 0; i < flyingStageTriggers.Count; i++)
        {
            float dist = Vector3.Distance(Camera.main.transform.position, flyingStageTriggers[i].transform.position);
            if (dist < nearestDist)
            {
                nearestDist = dist;
            }
        }
        return nearestDist;
    }

    public Vector3 GetPositionOfNearestTrigger()
    {
        float nearestDist = float.MaxValue;

        // With no trigger in flight the launch point itself is returned; otherwise the result is
        // the nearest trigger's offset from the camera.
        Vector3 nearestPosition = new Vector3(0, startY, startZ); ;
        for (int i = 0; i < flyingStageTriggers.Count; i++)
        {
            float dist = Vector3.Distance(Camera.main.transform.position, flyingStageTriggers[i].transform.position);
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearestPosition = flyingStageTriggers[i].transform.position - Camera.main.transform.position;
            }
        }
        return nearestPosition;
    }

    public void SetPortalColour(Color newColor)
    {
        for (int i=0; i<allStageTriggers.Count; i++)
        {
            allStageTriggers[i].SetRingColor(newColor);
        }
    }

    void Update()
    {
        float xNorm = 0;
        float yLimitHigh = main.steering.yLimitHigh;
        float yLimitLow = main.steering.yLimitLow;

        

        // InverseLerp maps both heights to 0..1 between the steering limits, clamping outside
        // them.
        float camY = Mathf.InverseLerp(yLimitLow, yLimitHigh, main.steering.target.y);
        float triggerY = Mathf.InverseLerp(yLimitLow, yLimitHigh, startY);

        float diff = Math.Abs(camY - triggerY);

        // Example: limits 0 and 50, target y 25 and startY 3 give 0.5 and 0.06, so 1 - 0.44 =
        // 0.56. A camera x of 25 with xLimit 50 then subtracts 0.2 * 0.5 = 0.1, leaving 0.46.
        cameraPortalAlignment = 1 - diff;
        cameraPortalAlignment -= .2f*(Mathf.Abs(main.steering.cameraGroup.transform.position.x) / main.steering.xLimit);
        
        cameraPortalAlignment = Mathf.Clamp01(cameraPortalAlignment);
        for (int i = 0; i < flyingStageTriggers.Count; i++)
        {
            flyingStageTriggers[i].alignmentIntensity = cameraPortalAlignment;
        }

        if (cameraPortalAlignment > 0.8f)
        {
            if (!cameraPortalAligned)
            {
                cameraPortalAligned = true;
            }
        }
        else
        {
            if (cameraPortalAligned)
            {
                cameraPortalAligned = false;
            }

        }

        

    }

    public void OnHeavyMessage(string type, float value)
    {
        if (type == (tickType.ToString()))
        {
            int val = (int)value;

            currentTickValue = val;
            // With interval 256 and flight 16, loop 1 gives 248 and loop 2 gives 504, so launches
            // come half a flight before each boundary.
            int minTickToTrigger = Mathf.FloorToInt(loopNumber * stageTriggerInterval - (flightTimeTicks / 2f));

            // From loopNumber 0 this bumps it to 1. The negative minimum already computed still
            // blocks a launch on this call.
            if (minTickToTrigger < 0)
            {
                loopNumber++;
            }

            switch (tickType)
            {
                case TickType.global_tick:
                    {

                        // Example: at loop 1, the first tick above 248 launches and moves the next
                        // threshold to 504. If a reset leaves loopNumber at 0 while ticks are at
                        // 1000, the branch below jumps it to 1000 / 256 + 1 = 4, so the next
                        // launch waits for tick 1017.
                        if (val != 0 && loopNumber > 0 && val > minTickToTrigger && minTickToTrigger >0)
                        {
                            loopNumber++;
                            if (armed)
                            {
                                LaunchStageTrigger();
                            }
                        }
                        else if (val != 0 && val > loopNumber * stageTriggerInterval)
                        {
                            // Catches up at once to the next loop boundary, so a reset while the
                            // tick is high does not launch on each of the following ticks.
                            loopNumber = val / stageTriggerInterval + 1;
                        }
                    }
                    break;
                case TickType.jupiter_tick:
                    {
                        // Jupiter ticks launch only on the tick exactly equal to
                        // stageTriggerInterval; loopNumber plays no part.
                        if (val == stageTriggerInterval)
                        {
                            if (armed)
                            {
                                LaunchStageTrigger();
                            }
                        }
                    }
                    break;
            }
        }
    }
}
