using UnityEngine;

public class CarEffectHotspot : MonoBehaviour, IRayListener
{
	[Range(0.0f, 1.0f)]
	public float pointed;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	void OnEnable()
	{
		Controller.AddRayListener(this);
	}

	void OnDisable()
	{
		Controller.RemoveRayListener(this);
	}

	public void OnRayUpdated(Ray ray)
	{
	}

	/// <summary>
	/// Shows the laser only while this hotspot is pointed at above 0.75 and the click button is not
	/// held.
	/// </summary>
	public bool ShowLaserPointer
	{
		get
		{
			return (pointed > 0.75f && !GvrController.ClickButton);
		}
	}
}
