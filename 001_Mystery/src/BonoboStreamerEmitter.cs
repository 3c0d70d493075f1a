/*
 * Keeps a fixed pool of streamer objects with trails. When fireStreamer is called while armed, it
 * launches one, and with doMirror a second at the opposite x, on a timed linear flight along z.
 * Each returns to the pool when its tween ends. While a streamer flies, Update keeps it just above
 * the terrain and moves it back by main's speed each frame.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BonoboStreamerEmitter : MonoBehaviour
{
    public BonoboMain main;


    public GameObject streamerSource;

    public class BonoboStreamer
    {
        public GameObject obj;
        public TrailRenderer trail;

        public BonoboStreamer(GameObject _obj, TrailRenderer _trail)
        {
            obj = _obj;
            trail = _trail;
        }
    }

    public List<BonoboStreamer> library;
    public List<BonoboStreamer> flying;

    public int divisionIndex = 0;
    public bool doMirror = false;

    public Vector3 start;
    public Vector3 end;

    public Gradient streamerGradient;

    public float beats = 8;
    public float minY = 20;
    public int POOL_SIZE = 16;
    public int divisions = 12;

    public bool armed = false;

    public Vector3 rotationAxis = new Vector3(0, 0, 1);

    public float xVariance = 50;

    public float TEMPO = 117;

    [InspectorButtonAttribute("fireStreamer")]
    public bool doFireStreamer;

    public float trailTime = 2;

    // Use this for initialization
    void Start()
    {
        library = new List<BonoboStreamer>();
        flying = new List<BonoboStreamer>();

        for (int i = 0; i < POOL_SIZE; i++)
        {
            GameObject thisStreamerObject = Instantiate(streamerSource, transform, false);

            // The trail is looked up once here and reused on every launch.
            BonoboStreamer streamer = new BonoboStreamer(thisStreamerObject, thisStreamerObject.GetComponentInChildren<TrailRenderer>());

            library.Add(streamer);

            thisStreamerObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {

        foreach (BonoboStreamer streamer in flying)
        {
            Vector3 pos = streamer.obj.transform.position;
            // Only positions nearer than the terrain's maxZ follow the ground, 2 units above it.
            if (pos.z < main.terrain.maxZ)
            {
                float height = main.terrain.EvaluateHeight(pos.x, pos.z);
                pos.y = height+2;
            }
            pos.z -= main.GetSpeed();
            streamer.obj.transform.position = pos;
        }
    }

    public void fireStreamer()
    {
        
        if(!armed)
        {
            return;
        }
        if (library.Count == 0)
        {
            return;
        }

        float xValue = Random.Range(-xVariance, xVariance);

        float colourIndex = Random.value;

        DoFireStreamer(colourIndex, xValue);

        // The pool can run out after the first launch, so it is checked again.
        if (doMirror && library.Count > 0)
        {
            DoFireStreamer(colourIndex, -xValue);
        }
    }

    private void DoFireStreamer(float colourIndex, float xValue)
    {
        BonoboStreamer streamer = library[0];

        library.RemoveAt(0);
        flying.Add(streamer);

        streamer.obj.SetActive(true);
        divisionIndex++;
        // Cycles through 0 to divisions - 1.
        divisionIndex = divisionIndex % divisions;

        TrailRenderer trail = streamer.trail;
        Color col = streamerGradient.Evaluate(colourIndex);
        trail.material.SetColor("_Color", col);
        trail.time = trailTime;

        streamer.obj.GetComponentInChildren<BonoboStreamerWiggle>().Reset();

        Vector3 startPos = new Vector3(xValue, Camera.main.transform.position.y + start.y, start.z);
        // The height follows the camera but never drops below minY.
        startPos.y = Mathf.Max(minY, startPos.y);
        streamer.obj.transform.localPosition = startPos;

        // For example, 8 beats at 117 bpm last 60 / 117 * 8 ≈ 4.1 s.
        float duration = (60 / TEMPO)*beats;

        streamer.obj.transform.DOMoveZ(end.z, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            streamer.obj.SetActive(false);
            flying.Remove(streamer);
            library.Add(streamer);
        });
    }

    /// <summary>
    /// Only streamers in flight get the gain; pooled ones keep their earlier value until set again
    /// while flying.
    /// </summary>
    public void setStreamerExposure(float exposure)
    {
        foreach (BonoboStreamer streamer in flying)
        {
            streamer.trail.material.SetFloat("_Gain", exposure);
        }
    }
}
