/*
 * Flies pooled objects from start to end on beat-timed tweens. SetLibrary loads the children of a
 * named child transform as the pool and clones them up to POOL_SIZE. While armed, trigger moves a
 * random pooled object into flying, scales it in, moves it over a set number of beats at
 * CarMain.TEMPO, then scales it out and returns it to library. rotate adds a shared random spin to
 * about a third of the flying objects, the manual flags in Update fire either action from the
 * Inspector, and an empty library name scales out all flying objects and empties both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DaliEmitter : MonoBehaviour
{
    /// <summary>
    /// Idle pool; objects move to flying while in the air and come back when their flight ends.
    /// </summary>
    public List<GameObject> library;
    private string currentLibraryName;
    public List<GameObject> flying;
    private Transform currentLibraryParent;

    public Vector3 start, end;

    public Vector3 rotationRange;
    public bool randomiseRotation = true;
    public Vector3 scaleRange;
    public bool randomiseScale = true;
    public Vector3 flightRotation = Vector3.zero;
    public float scale = 1f;
    [RangeAttribute(0f, 100f)] public float emitterRadius = 10f;
    public float emitterMaxRadius = 10f;

    public float scaleTime;

    public float beats = 8f;

    public bool armed;

    public bool manualTrigger, manualRotate;

    public int POOL_SIZE = 16;
    /// <summary>
    /// Index of the last pick, which uniqueRandom avoids drawing twice in a row.
    /// </summary>
    private int lastRandomIndex = -1;

    // Use this for initialization
    void Start ()
    {
        flying = new List<GameObject>();

        for (int i = 0; i < library.Count; i++)
        {
            library[i].transform.localPosition = start;
            library[i].SetActive(false);
        }

        
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (manualTrigger)
        {
            trigger();
            manualTrigger = false;
        }
        if (manualRotate)
        {
            rotate();
            manualRotate = false;
        }
	}

    public void trigger()
    {
        if (!armed)
            return;

        // At least two entries are needed: with one, uniqueRandom could only draw 0 and would keep
        // redrawing when 0 was the last pick.
        if (library.Count <= 1)
        {
            return;
        }

        // The avoided value is a list position, and the list shrinks as objects fly, so the same
        // position can hold a different object than last time.
        int r = uniqueRandom(library.Count, lastRandomIndex);
        lastRandomIndex = r;

        GameObject go = library[r];

        if (flying.Contains(go))
        {
            return;
        }

        library.Remove(go);
        flying.Add(go);

        go.SetActive(true);

        Vector3 startPosition = start;
        Vector3 endPosition = end;

        Vector2 emitterOffset = Vector2.zero;

        // Start and end get the same offset, so the path stays parallel: a random xy direction at
        // a distance between emitterRadius and emitterMaxRadius, exactly 10 with the defaults.
        if (emitterRadius > 0 && emitterMaxRadius > 0)
        {
            emitterOffset = Random.insideUnitCircle.normalized * Random.Range(emitterRadius, emitterMaxRadius);
        }
        startPosition += new Vector3(emitterOffset.x, emitterOffset.y, 0);
        endPosition += new Vector3(emitterOffset.x, emitterOffset.y, 0);

        if (randomiseRotation)
        {
            // Each axis gets its range times its own random fraction in [0, 1].
            go.transform.localRotation = Quaternion.Euler(new Vector3(rotationRange.x * Random.value, rotationRange.y * Random.value, rotationRange.z * Random.value));
        }

        Vector3 scaleFinal = Vector3.one;
        
        if (randomiseScale)
        {
            // One shared offset keeps proportions even: scaleRange (0.5, 0.5, 0.5) with offset
            // -0.4 gives a scale of 0.8 on every axis.
            float someOffset = Random.Range(-1f, 1f);
            scaleFinal = Vector3.one + new Vector3(scaleRange.x * someOffset, scaleRange.y * someOffset, scaleRange.z * someOffset);
        }

        // Flight time in beats: at tempo 120 and 8 beats, 60/120 · 8 = 4 seconds.
        float timeInSeconds = (60f / CarMain.TEMPO) * beats;
        
        go.transform.localPosition = startPosition;
        
        if (scaleTime > 0)
        {
            go.transform.localScale = Vector3.zero;
            go.transform.DOScale(scaleFinal, scaleTime).SetEase(Ease.OutSine);
        }
        else
        {
            go.transform.localScale = scaleFinal;
        }

        // flightRotation is added on every tween update, so the spin speed follows the frame rate.
        go.transform.DOLocalMove(endPosition, timeInSeconds).SetEase(Ease.Linear).OnUpdate(()=>{
            go.transform.Rotate(flightRotation);
        }).OnComplete(() => 
        {            
            go.transform.DOScale(Vector3.zero, 0.5f).OnComplete(()=>
            {
                // The check skips objects that SetLibrary cleared from flying in the meantime;
                // otherwise the object is parked 1000 units further along z, hidden and returned
                // to library.
                if (flying.Contains(go))
                {
                    flying.Remove(go);
                    go.transform.localPosition = startPosition + new Vector3(0f, 0f, 1000f);
                    go.SetActive(false);
                    library.Add(go);
                }
            });            
        });
    }

    public void rotate()
    {
        if (flying.Count == 0)
        {
            return;
        }

        // A third, rounded down: 7 flying gives 2 turns, fewer than 3 gives none. Picks are with
        // replacement, so one object can turn twice, and every pick adds the same euler angles
        // over half a beat.
        int rotateCount = Mathf.FloorToInt(flying.Count / 3f);

        Vector3 additionalEuler = new Vector3(rotationRange.x * Random.value * 1f, rotationRange.y * Random.value * 1f, rotationRange.z * Random.value * 1f);


        for (int i = 0; i < rotateCount; i++)
        {
            GameObject go = flying[Random.Range(0, flying.Count)];
            go.transform.DOLocalRotate(additionalEuler, (((60f / CarMain.TEMPO) * 0.5f)) ,RotateMode.LocalAxisAdd).SetEase(Ease.InOutSine);
        }
    }

    public void SetLibrary(string libraryName)
    {
        // An empty name empties the emitter: the tweens on each flying object are killed, so their
        // flight OnComplete never returns them, and they shrink out and are hidden with their
        // scale reset.
        if (libraryName == string.Empty)
        { 
            currentLibraryName = libraryName;

            List<GameObject> trash = new List<GameObject>();

            trash.AddRange(flying);

            for (int i = 0; i < trash.Count; i++)
            {
                // Copying i gives each closure its own index, since the loop variable is shared
                // across iterations.
                int index = i;
                DOTween.Kill(trash[index].transform);
                trash[index].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutSine).OnComplete(()=>
                {
                    trash[index].SetActive(false);
                    trash[index].transform.localScale = Vector3.one;
                });
            }

            library.Clear();
            flying.Clear();

            return;
        }

        // Reloading the current library is skipped, which keeps flights running.
        if (libraryName == currentLibraryName)
        {
            return;
        }

        currentLibraryName = libraryName;

        library.Clear();
        flying.Clear();
        
        Transform trans = transform.Find(libraryName);

        // The named child must exist under this transform.
        foreach (Transform child in trans)
        {
            library.Add(child.gameObject);
        }

        int librarySize = library.Count;

        // Pads the pool with clones of the original children only, since r stays below
        // librarySize, and avoids the same source twice in a row when there is more than one: 5
        // children and POOL_SIZE 16 give 11 clones.
        while (library.Count < POOL_SIZE)
        {
            int r = 0;
            if (librarySize > 1)
            {

                r = uniqueRandom(librarySize, lastRandomIndex);
            }

            // Clones are parented under the same transform, so the loop below hides them too.
            library.Add(GameObject.Instantiate(library[r], trans));
            lastRandomIndex = r;
        }
        

        foreach (Transform child in trans)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Draws in [0, upperLimit) until the result differs from lastNumber, recursing on each repeat;
    /// upperLimit 0 returns 0. A lastNumber outside the range, such as the initial -1, never
    /// matches.
    /// </summary>
    public int uniqueRandom(int upperLimit, int lastNumber)
    {
        if (upperLimit == 0)
        {
            return 0;
        }

        int r = Random.Range(0, upperLimit);

        if (r == lastNumber)
        {
            return uniqueRandom(upperLimit, lastNumber);
        }

        return r;
    }
}
