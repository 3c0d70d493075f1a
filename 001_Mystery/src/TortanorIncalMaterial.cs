using UnityEngine;

/// <summary>
/// Copies the sky texture into the material matcap every frame so it follows sky changes.
/// </summary>
public class TortanorIncalMaterial : MonoBehaviour
{
    public Material targetMaterial;
    public Sky sourceSky;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // This writes to a shared material asset, so every user of it changes.
        targetMaterial.SetTexture("_MatCap", sourceSky.skyTexture);
    }
}
