/*
 * Sets per-mesh illumination on the SHColorManager. Start zeroes each group in
 * ILLUMINATION_GROUPS_BY_ID, Update sets each ALWAYS_ILLUMINATED_IDS mesh to 1 every frame, and
 * Heavy messages named light_N set the group at index N. It also forwards chapterPlayProgress to
 * the manager's Progress, pausing during a chapter transition and resuming when the manager
 * reports it complete.
 */
using UnityEngine;

public class TortanorIlluminator : MonoBehaviour
{
    public TortanorEnvViewModel viewModel;
    public SHColorManager colorManager;
    public HeavyTortanorInterface hvInterface;

    public bool DEBUG_NO_PROGRESS = false;

    /// <summary>
    /// Array position is the N of a light_N message, so reordering entries changes which mesh each
    /// Heavy light index drives.
    /// </summary>
    private static MeshID_Tortanor[] ILLUMINATION_GROUPS_BY_ID = new MeshID_Tortanor[] { 
        MeshID_Tortanor.HangClusterBuds,
        MeshID_Tortanor.FungusSideCuts,
        MeshID_Tortanor.FungusSmall,
        MeshID_Tortanor.FungusBigLump,

        MeshID_Tortanor.SporeInner,
        MeshID_Tortanor.SporeInner2,
        MeshID_Tortanor.SporeOuter1,
        MeshID_Tortanor.SporeOuter2,

        MeshID_Tortanor.WillowBud,
        MeshID_Tortanor.CoralCuts,
        MeshID_Tortanor.CoralCore,
        MeshID_Tortanor.PodGroundCuts,

        MeshID_Tortanor.PodHangCuts,
        MeshID_Tortanor.Tentacles,
        MeshID_Tortanor.HangVineIcicleChunk,
        MeshID_Tortanor.HangVineIcicle,
        };

    private static MeshID_Tortanor[] ALWAYS_ILLUMINATED_IDS = new MeshID_Tortanor[] {
        MeshID_Tortanor.Cave_Color,
        MeshID_Tortanor.HangClusters,

        MeshID_Tortanor.FungusSideBody,
        MeshID_Tortanor.FungusSideCuts,
        MeshID_Tortanor.FungusBigBody,

        MeshID_Tortanor.WillowStem,
        

        MeshID_Tortanor.CoralOutside,
        MeshID_Tortanor.CoralInside,

        MeshID_Tortanor.PodGroundOutside,
        MeshID_Tortanor.PodGroundInside,
        MeshID_Tortanor.PodHangOutside,
        MeshID_Tortanor.PodHangInside,

        MeshID_Tortanor.HangVineBody,
    };

    public bool oscEnabled;

    // Start is called before the first frame update
    void Start()
    {
        // Keeps Update and message handling running while the application is unfocused.
        Application.runInBackground = true;
        viewModel.ChapterChanged += OnChapterChanged;
       
        viewModel.chapterPlayProgress.Bind(OnProgressChanged);

        hvInterface.OnMessageReceived += OnHeavyMessage;
        for (var i = 0; i < ILLUMINATION_GROUPS_BY_ID.Length; i++) {
            colorManager.SetIllumination((int)ILLUMINATION_GROUPS_BY_ID[i], 0.0f);
        }
    }

    void Update() {
        for(var i = 0; i < ALWAYS_ILLUMINATED_IDS.Length; i++) {
            colorManager.SetIllumination((int)ALWAYS_ILLUMINATED_IDS[i], 1.0f);
        }
    }

    void OnHeavyMessage(string type, float value) {
        if (type.StartsWith("light_")) {
            try { 
                // For "light_3", the text after the first underscore parses to 3, which selects
                // FungusBigLump. An empty or non-numeric suffix throws and is logged as a warning,
                // while out-of-range numbers are logged and ignored.
                var index = System.Int32.Parse(type.Split('_')[1]);
                if (index > -1 && index < ILLUMINATION_GROUPS_BY_ID.Length) {
                    colorManager.SetIllumination((int)ILLUMINATION_GROUPS_BY_ID[index], value);
                } else {
                    Debug.Log("Tried sending bad light index for illumination = " + index);
                }
            } catch (System.Exception) {
                Debug.LogWarning("Incorrect light message from Heavy : " + type);
            }
        }
    }

    void OnChapterChanged(TortanorChapterChangeData chapterChange) {
        // Progress forwarding stops until the transition completes. Subscribing before SetChapter
        // means a completion raised during that call is still heard.
        viewModel.chapterPlayProgress.Unbind(OnProgressChanged);

        colorManager.ChapterTransitionComplete += OnChapterTransitionComplete;
        colorManager.SetChapter(chapterChange);
    }

    void OnChapterTransitionComplete() {
        // The handler removes itself, so each chapter change rebinds progress once.
        colorManager.ChapterTransitionComplete -= OnChapterTransitionComplete;

        viewModel.chapterPlayProgress.Bind(OnProgressChanged);
    }

    void OnProgressChanged(float value) {
        if (DEBUG_NO_PROGRESS) {
            return;
        }
        colorManager.Progress = value;
    }
}
