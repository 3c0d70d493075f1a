/*
 * Shows the two rails, growing them in with tweens, only while the PlayerPrefs key reducedMotion
 * is 1; otherwise they stay hidden. Start applies the current setting and subscribes to
 * Controller.rayActive. That callback re-reads the preference and acts only when it disagrees with
 * showingRails. OnDestroy removes the subscription.
 */
using DG.Tweening;
using UnityEngine;

public class CarStaticRails : MonoBehaviour
{
    public GameObject leftRail;
    public GameObject rightRail;
    bool showingRails;

    float defaultRadiusXZ = 0.05f;
    float defaultLength = 0.05f;

    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.GetInt("reducedMotion") == 1)
        {
            ShowRailsAnimation();
        }
        else
        {
            leftRail.SetActive(false);
            rightRail.SetActive(false);
        }
        Controller.rayActive.Bind(OnRayActiveChanged);
    }


    public void ShowRailsAnimation()
    {
                
        showingRails = true;
        // Full size is read from leftRail's current scale, so the rails must be at full size when
        // this runs.
        defaultRadiusXZ = leftRail.transform.localScale.x;
        defaultLength = leftRail.transform.localScale.y;

        leftRail.SetActive(true);
        rightRail.SetActive(true);

        // XZ starts at zero and tweens to the captured radius over 5 s, while length stays
        // unchanged.
        leftRail.transform.localScale = new Vector3(0f, defaultLength, 0f);
        rightRail.transform.localScale = new Vector3(0f, defaultLength, 0f);

        leftRail.transform.DOScale(new Vector3(defaultRadiusXZ, defaultLength, defaultRadiusXZ), 5f).SetEase(Ease.OutSine);
        rightRail.transform.DOScale(new Vector3(defaultRadiusXZ, defaultLength, defaultRadiusXZ), 5f).SetEase(Ease.OutSine);

        float originLeftX = leftRail.transform.localPosition.x;
        // Each rail starts at local (0, -5, 0). Over 5 s it tweens toward its previous local x, y
        // -1 and z 0, which DOMove treats as a world position.
        leftRail.transform.localPosition = new Vector3(0f, -5f, 0f);
        leftRail.transform.DOMove(new Vector3(originLeftX, -1f, 0f), 5f).SetEase(Ease.OutSine);
        float originRightX = rightRail.transform.localPosition.x;
        rightRail.transform.localPosition = new Vector3(0f, -5f, 0f);
        rightRail.transform.DOMove(new Vector3(originRightX, -1f, 0f), 5f).SetEase(Ease.OutSine);
        
    }

    public void OnRayActiveChanged(bool value)
    {
        // The bool from rayActive is ignored and the event only prompts a resync with the
        // preference. Nothing happens when the shown state already matches.
        if (showingRails != (PlayerPrefs.GetInt("reducedMotion") == 1))
        {
            if (PlayerPrefs.GetInt("reducedMotion") == 1)
            {
                ShowRailsAnimation();
            }
            else
            {
                leftRail.SetActive(false);
                rightRail.SetActive(false);
                showingRails = false;
            }
        }
        }

    private void OnDestroy()
    {
        Controller.rayActive.Unbind(OnRayActiveChanged);
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
