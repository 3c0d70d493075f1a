/*
 * Builds a jittered grid of crusher groups, each a container holding two facing clones of
 * pistonSource. Snare messages from heavyWrapper slam them together, and so does ticking
 * manualTrigger in the inspector. Start subscribes to the wrapper and fills the crushers list.
 * Each hit runs triggerCrusher, whose tweens move both pistons to world height zero and back out.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RalsalixCarCrushers : MonoBehaviour {

    public Hv_horizons_fly_LibWrapper heavyWrapper;
    public GameObject pistonSource;
    public bool manualTrigger;
    public bool flip;

    public int crusherMask;
    public List<CrusherGroup> crushers = new List<CrusherGroup>();
    public float crusherSpacing = 100;
    public int size = 3;
    public float crusherPullback = 100;

    #region heavy interaction

    private void onHeavyFloatMessage(Hv_horizons_fly_LibWrapper.FloatMessage message)
    {
        var recv = message.receiverName;
        var val = message.value;

        switch (recv)
        {
            case "drum_play":
                if (val == 1)
                {
                    // crusherMask is incremented before use and reduced mod 2 afterwards, so hits
                    // alternate when it starts from 0. Mask 1 fires every crusher, mask 2 fires
                    // only even indices, then it returns to 1.
                    crusherMask++;
                    for (int i = 0; i < crushers.Count; i++)
                    {
                        if (i % crusherMask == 0)
                        {
                            triggerCrusher(crushers[i]);
                        }
                    }

                    crusherMask = crusherMask % 2;
                }
                break;
        }   
    }

    #endregion
    // Use this for initialization
    void Start () {
        heavyWrapper.RegisterSendHook();
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;

        var min = -size;

        // Both axes run from -size to size-1, giving (2*size)^2 groups, which is 36 for size 3.
        // Each coordinate also gets up to 20% of crusherSpacing as random jitter.
        for(int i=min; i<size; i++) {
            for (int j = min; j < size; j++)
            {
                createCrusherGroup(pistonSource, gameObject, new Vector3(i * crusherSpacing + Random.value*crusherSpacing*0.2f, 0, j * crusherSpacing + Random.value * crusherSpacing * 0.2f));
            }
        }
	}

    public void createCrusherGroup(GameObject sourceRef, GameObject parent, Vector3 location) {
        GameObject container = new GameObject();
        container.name = "crusher";
        container.transform.parent = parent.transform;
        container.transform.localPosition = location;
        // Tilts the container about Z by a random angle between -0.1 and 0.1 degrees.
        container.transform.Rotate(new Vector3(0, 0, (Random.value-0.5f)*0.2f));

        GameObject g1 = GameObject.Instantiate(sourceRef, container.transform);
        GameObject g2 = GameObject.Instantiate(sourceRef, container.transform);

        //set locations
        // The container already sits at location, so the pistons are placed relative to it.
        g1.transform.localPosition = new Vector3(0, crusherPullback,0);
        g2.transform.localPosition = -new Vector3(0, crusherPullback, 0);
        // Instantiate copies the source's active state, so the clones are activated explicitly.
        g1.SetActive(true);
        g2.SetActive(true);

        // Turning the lower piston 180 degrees about X makes the two pistons face each other.
        g2.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(1, 0, 0));

        CrusherGroup c = new CrusherGroup();
        c.container = container;
        c.pistonA = g1;
        c.pistonB = g2;
        crushers.Add(c);
    }

    public void triggerCrusher(CrusherGroup c) {
        // DOMoveY animates world Y. The pistons close on world height 0 in 0.05 s, then return to
        // world heights crusherPullback and -crusherPullback over one second.
        var tweenerA = c.pistonA.transform.DOMoveY(0, 0.05f);
        var tweenerB = c.pistonB.transform.DOMoveY(0, 0.05f);
        tweenerA.SetEase(Ease.InCirc);
        tweenerB.SetEase(Ease.InCirc);

        tweenerA.OnComplete(() => {
            var t = c.pistonA.transform.DOMoveY(crusherPullback, 1f);
            t.SetEase(Ease.InCirc);
        });
        tweenerB.OnComplete(() => {
            var t = c.pistonB.transform.DOMoveY(-crusherPullback, 1f);
            t.SetEase(Ease.InCirc);

        });
    }
	
	// Update is called once per frame
	void Update () {
		// manualTrigger acts as a one-shot button: it is cleared at once and fires every crusher.
		if(manualTrigger) {
            manualTrigger = false;
            for(int i=0; i<crushers.Count; i++) {
                triggerCrusher(crushers[i]);
            }
        }
	}
}
