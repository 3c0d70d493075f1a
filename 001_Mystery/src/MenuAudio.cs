/*
 * Keeps one menu sound player that survives scene loads and is driven through static methods. The
 * first instance claims the static slot in Awake and later copies destroy themselves. Start fades
 * the drone in, and FadeOut silences it over three seconds, then destroys the object, which clears
 * the slot in OnDestroy.
 */
using UnityEngine;
using DG.Tweening;

public class MenuAudio : MonoBehaviour
{
    private static MenuAudio _instance = null;
    public AudioSource drone;
    public AudioSource click;
    public AudioSource hover;
    private static TweenCallback completeCallback;
	
	public float defaultLevel = 1f;
	

    private void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("More than two instances of MenuAudio exist. Destroying this one");
            Destroy(gameObject);
            return;

        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // Only the registered instance empties the slot, so a destroyed duplicate leaves it
        // pointing at the survivor.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
		FadeIn();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
	
    public static MenuAudio Instance
    {
        get
        {
            // Unlike the static methods, which log and return, this getter throws when no instance
            // exists.
            if (_instance == null)
            {
                throw new System.Exception("Tried to access MenuAudio when one doesn't exist in the scene");
            }
            return _instance;
        }
    }

    public static void FadeIn()
    {
        if (_instance == null)
        {
            Debug.LogError("Tried to fade in MenuAudio when one doesn't exist in the scene");
            return;
        }

        // DOFade tweens the drone's volume to defaultLevel over one second.
        _instance.drone.DOFade(_instance.defaultLevel, 1f);

    }

    public static void FadeOut()
    {
        if (_instance == null)
        {
            Debug.LogError("Tried to fade out MenuAudio when one doesn't exist in the scene");
            return;
        }

        // Destroying the object after the fade empties the slot through OnDestroy, so a new
        // instance can register.
        _instance.drone.DOFade(0, 3f).OnComplete(() => {
            Destroy(_instance.gameObject);
        });

    }

    /// <summary>
    /// With no instance this logs and returns without playing.
    /// </summary>
    public static void Click()
    {
        if (_instance == null)
        {
            Debug.LogError("Tried to fade out MenuAudio when one doesn't exist in the scene");
            return;
        }
        _instance.click.Play();
    }

    public static void Hover()
    {
        if (_instance == null)
        {
            Debug.LogError("Tried to fade out MenuAudio when one doesn't exist in the scene");
            return;
        }
        _instance.hover.Play();
    }
}
