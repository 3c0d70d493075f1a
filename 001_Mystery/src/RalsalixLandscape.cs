/*
 * Builds a flat triangle mesh over the square -1..1 in X and Z and drives its material from chord
 * messages. Each chord adds 1 to morph through a tween. Update pushes morph, scale and the colour
 * of the linked RalsalixBinaryBackground into the shader every frame. The mesh is made once in
 * Start with no shared vertices, so every triangle carries its own UVs.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RalsalixLandscape : MonoBehaviour {

    public int xSteps;
    public int zSteps;
    public Material material;
    float left = -1;
    float right = 1;
    float bottom = -1;
    float top = 1;

    public Hv_horizons_fly_LibWrapper heavyWrapper;
    public RalsalixBinaryBackground background;

    float morph;
    public float morphDuration = 1.0f;
    public float scale = 150;

    #region heavy interaction

    private void onHeavyFloatMessage(Hv_horizons_fly_LibWrapper.FloatMessage message)
    {
        var recv = message.receiverName;
        var val = message.value;

        switch (recv)
        {
            case "chord_play":
                // The target morph+1 is read when the message arrives, so morph grows by one per
                // chord with no upper bound. A chord that arrives mid-tween aims one above the
                // partly tweened value.
                DOTween.To(() => morph, x => morph = x, morph+1, morphDuration).SetEase(Ease.OutCubic);
                
                break;
        }
    }
    #endregion

    // Use this for initialization
    void Start () {
        heavyWrapper.RegisterSendHook();
        heavyWrapper.FloatReceivedCallback += onHeavyFloatMessage;


    MeshFilter terrainD = this.gameObject.AddComponent<MeshFilter>();


        Mesh terrainMesh = new Mesh();
        terrainD.mesh = terrainMesh;
        var terrainRend = this.gameObject.AddComponent<MeshRenderer>();
        terrainRend.material = material;


        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();

        // Cells step by 2/xSteps and 2/zSteps, but both loops stop one short. That gives
        // (xSteps-1)*(zSteps-1) cells, each with two triangles and six vertices.
        for (int j = 0; j < zSteps - 1; j++)
        {
            float y = (top - bottom) * (j + 0) / zSteps + bottom;
            float y2 = (top - bottom) * (j + 1) / zSteps + bottom;
            for (int i = 0; i < xSteps - 1; i++)
            {
                float x = (right - left) * i / xSteps + left;
                float x2 = (right - left) * (i + 1) / xSteps + left;

                Vector3 p1, p2, p3, p4;
                
                bool pairRow = j%2 == 0;

                // This is half a cell width. Even rows shift the upper edge right by it and odd
                // rows shift the lower edge, so neighbouring rows interlock. With xSteps 4 a cell
                // is 0.5 wide and the shift is 0.25, so the first even cell has p1 (-1,y), p2
                // (-0.5,y), p3 (-0.75,y2) and p4 (-0.25,y2).
                float offset = 0.5f*(right - left) / xSteps;

                if(pairRow) {
                    p1 = new Vector3(x, 0, y);
                    p2 = new Vector3(x2, 0, y);
                    p3 = new Vector3(x+offset, 0, y2);
                    p4 = new Vector3(x2 + offset, 0, y2);

                    vertices.Add(p1);
                    vertices.Add(p3);
                    vertices.Add(p2);
                    vertices.Add(p2);
                    vertices.Add(p3);
                    vertices.Add(p4);
                }else {
                    p1 = new Vector3(x + offset, 0, y);
                    p2 = new Vector3(x2 + offset, 0, y);
                    p3 = new Vector3(x, 0, y2);
                    p4 = new Vector3(x2, 0, y2);

                    vertices.Add(p1);
                    vertices.Add(p3);
                    vertices.Add(p4);
                    vertices.Add(p2);
                    vertices.Add(p1);
                    vertices.Add(p4);
                }
              

                // Each triangle's three vertices get the X and Z of its centroid as UV, so the
                // shader sees one constant UV per face.
                Vector3 c = pairRow ? (p1 + p2 + p3)/3 : (p1 + p3 + p4)/3;
                Vector3 c2 = pairRow ? (p4 + p2 + p3) /3 : (p2 + p1 + p4)/3;

                for(int t=0; t<3; t++) {
                uvs.Add(new Vector3(c.x, c.z));
                }
                for(int t=0; t<3; t++) {
                uvs.Add(new Vector3(c2.x, c2.z));
                }
            }
        }

        // Vertices are never shared, so the triangle list is simply 0 to count-1 in order.
        List<int> indices = new List<int>();
        for (int i = 0; i < vertices.Count; i++)
        {
            indices.Add(i);
        }

        terrainMesh.vertices = vertices.ToArray();
        terrainMesh.triangles = indices.ToArray();
        terrainMesh.uv = uvs.ToArray();
        // Huge bounds keep the renderer from ever being frustum-culled.
        terrainMesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(float.MaxValue, float.MaxValue, float.MaxValue));
    }
	
	// Update is called once per frame
	void Update () {
        this.GetComponent<MeshRenderer>().material.SetFloat("_Morph", morph);
        this.GetComponent<MeshRenderer>().material.SetColor("_BackgroundColor", background.GetColor());
        this.GetComponent<MeshRenderer>().material.SetFloat("_Scale", scale);
    }
}
