/*
 * Opens this object's top sides when the model's chapter matches the assigned chapter and closes
 * them otherwise. It binds to the model chapter in Start. Each open tween is kept per side, so
 * Close can stop a running open before rotating that side back to zero.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TortanorChapterIndicator : MonoBehaviour
{
    public TortanorModel model;

    public TortanorModel.Chapters chapter;

    public GameObject incalTop;
    public List<GameObject> topSides;
    public List<Vector3> topOpenOrientations;

    public bool manualOpen;
    public bool manualClose;

    public float openAngle = 40f;

    public float openCloseDuration = 2f;
    public float openCloseDelay = 3f;
    public float restingAngle = 61f;
    public float activateDuration = 4f;

    private Tweener[] openTweens;
    
    private void Start()
    {
        // Open and Close both index this array by side, so they need Start to have run first.
        openTweens = new Tweener[topSides.Count];

        model.chapter.Bind(OnChapterChange);
    }

    void OnChapterChange(TortanorModel.Chapters newChapter)
    {
        if (newChapter == chapter)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    [InspectorButton("PlayOpen")]
    public bool debugOpen;
    
    [InspectorButton("Close")]
    public bool debugClose;
    
    public void PlayOpen()
    {
        Open();
    }

    public void Open(float baseDelay = 0f)
    {
        Vector3 angle = new Vector3(openAngle, openAngle, openAngle);
        for (int i = 0; i < topSides.Count; i++)
        {
            Vector3 orientation = topOpenOrientations[i];
            // Componentwise scale. For example, orientation (1, 0, -1) with openAngle 40 gives a
            // target of (40, 0, -40) degrees.
            orientation.Scale(angle);
            // Sides are staggered by 0.2 s each. With baseDelay 0, the side at index 2 starts at
            // 0.4 s.
            Tweener tween = topSides[i].transform.DOLocalRotate(orientation, openCloseDuration).SetDelay(baseDelay + 0.2f * i).SetEase(Ease.OutBack);
            openTweens[i] = tween;
        }
    }

    public void Close()
    {
        for (int i = 0; i < topSides.Count; i++)
        {
            // Killing the open tween stops it from fighting the closing rotation on the same
            // transform.
            if (openTweens[i] != null)
            {
                openTweens[i].Kill();
            }
            topSides[i].transform.DOLocalRotate(Vector3.zero, openCloseDuration).SetEase(Ease.OutBack);
        }
    }
}
