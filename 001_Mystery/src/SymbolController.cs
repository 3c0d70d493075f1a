/*
 * Arranges a fixed set of cloned elements into named shapes and scatters them again. Start maps
 * each library symbol's name to the transforms of its children, then clones numElements copies of
 * a template. selectSymbol flies clone i to child i of the chosen symbol and fades the shared
 * colour toward baseColor. scatter sends the clones to random points on a sphere and fades toward
 * transparentColor. Colour tweens report back through onColorUpdate, which keeps currentColor up
 * to date so the next fade starts where the last stopped; two inspector flags trigger these
 * actions from Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SymbolController : MonoBehaviour
{
    public List<GameObject> symbolLibrary;
    public GameObject sourceElement;
    public GameObject symbolContainer;
    public int numElements = 12;
    public float scatterRadius = 100;
    public float tweenTime = 1f;
    public string currentSymbol = string.Empty;

    public Dictionary<string, List<Transform>> forms;
    public Dictionary<string, Color> colors;

    public List<GameObject> elements = new List<GameObject>();

    public List<Transform> currentForm;

    public bool manualChange;
    public bool manualScatter;

    public Color baseColor;
    public Color transparentColor;
    public Color currentColor;

    // Start is called before the first frame update
    void Start()
    {
        forms = new Dictionary<string, List<Transform>>();

        for (int i = 0; i < symbolLibrary.Count; i++)
        {
            List<Transform> points = new List<Transform>();
            GameObject symbol = symbolLibrary[i];
            foreach (Transform t in symbol.GetComponentsInChildren<Transform>())
            {
                // GetComponentsInChildren includes the symbol's own transform, which is not a
                // target point, so it is skipped.
                if (t != symbol.transform) points.Add(t);
            }
            // Dictionary.Add throws if two library symbols share a name.
            forms.Add(symbol.name, points);
        }

        for (int i = 0; i < numElements; i++)
        {
            // Each clone is activated, so the template itself can stay inactive.
            GameObject instance = GameObject.Instantiate(sourceElement, symbolContainer.transform, false);
            instance.SetActive(true);
            instance.name = "symbol element " + i.ToString();
            elements.Add(instance);
        }
    }

    public void selectSymbol(string name)
    {
        if (!forms.ContainsKey(name))
        {
            Debug.LogWarning("symbol name " + name + " not found in forms");
            return;
        }

        currentForm = forms[name];

        Debug.Log("selecting symbol " + name);
        // Every symbol used here needs at least numElements child points, since clone i always
        // goes to point i.
        for (int i = 0; i < numElements; i++)
        {
            // The path passes a point up to one unit away from the target before ending on it,
            // giving each element a slightly different approach.
            Vector3[] positionArray = new Vector3[2];
            positionArray[0] = currentForm[i].position + Random.insideUnitSphere;
            positionArray[1] = currentForm[i].position;
            Hashtable args = new Hashtable();
            args.Add("path", positionArray);
            args.Add("time", tweenTime);
            args.Add("easetype", iTween.EaseType.easeOutQuad);
            iTween.MoveTo(elements[i], args);

            Hashtable args2 = new Hashtable();
            // Passing the Transform gives iTween that point's rotation as the goal.
            args2.Add("rotation", currentForm[i]);
            args2.Add("time", tweenTime);
            args2.Add("easetype", iTween.EaseType.easeInOutQuad);
            iTween.RotateTo(elements[i], args2);
        }

        Hashtable args3 = new Hashtable();
        args3.Add("from", currentColor);
        args3.Add("to", baseColor);
        args3.Add("time", tweenTime);
        // iTween calls onColorUpdate by name on this object with each interpolated colour.
        args3.Add("onupdate", "onColorUpdate");
        args3.Add("onupdatetarget", this.gameObject);

        iTween.ValueTo(this.gameObject, args3);

        currentSymbol = name;
    }

    void onColorUpdate(Color newColor)
    {
        currentColor = newColor;
        for (int i = 0; i < numElements; i++)
        {
            // Reading .material gives each renderer its own material instance, so the colour
            // change touches only these clones.
            elements[i].GetComponent<MeshRenderer>().material.SetColor("_BaseColor", newColor);
        }
    }

    public void scatter()
    {
        // Clearing the name means a later manualChange only logs a warning, unless a symbol's name
        // is empty.
        currentSymbol = string.Empty;

        for (int i = 0; i < numElements; i++)
        {
            // A unit-sphere point scaled by scatterRadius lies exactly scatterRadius from the
            // origin; radius 100 puts every element 100 units out.
            Vector3 p = Random.onUnitSphere;
            p.Scale(new Vector3(scatterRadius, scatterRadius, scatterRadius));

            Hashtable args = new Hashtable();
            args.Add("position", p);
            args.Add("time", tweenTime);
            args.Add("easetype", iTween.EaseType.linear);
            iTween.MoveTo(elements[i], args);
        }

        Hashtable args3 = new Hashtable();
        args3.Add("from", currentColor);
        args3.Add("to", transparentColor);
        args3.Add("time", tweenTime);
        args3.Add("onupdate", "onColorUpdate");
        args3.Add("onupdatetarget", this.gameObject);

        iTween.ValueTo(this.gameObject, args3);
    }

    // Update is called once per frame
    void Update()
    {
        if (manualChange)
        {
            // Each flag is cleared when handled, so one inspector tick triggers one action.
            manualChange = false;
            selectSymbol(currentSymbol);
        }
        if (manualScatter)
        {
            scatter();
            manualScatter = false;
        }
    }
}
