using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Lays track one step ahead of the player. currentOffset and currentRotation describe the section
/// being travelled, nextSectionInfo holds the exits already built ahead, and history records every
/// step in order.
/// </summary>
public class SectionCreator : MonoBehaviour
{
    public GameObject container;

    public GameObject currentSection;
    public WorldSectionType currentSectionType;
    public WorldSectionInfo nextSectionInfo;

    public GameObject previousSection;
    public GameObject exitL, exitR, exitStraight;

    public List<WorldSectionInfo> history = new List<WorldSectionInfo>();
    public ArrayList sectionTrash = new ArrayList();

    public GameObject pathContainer;
    // this contains a PathLine for each path option e.g junction has three

    public float tSizeStraight = 60.355f; 
    public float tSizeJunc = 50.0f;
    public float dJunc2Junc;
    public float dStraight2Straight;
    public float dJunc2Straight;
    public float dStraight2Junc;

    // current top left corner of created section, while creating
    public Vector2 currentOffset = new Vector2(0, 0);
    // current rotation of section, updated per choice
    public float currentRotation = 0.0f;
    // the depth of current growth, a count of number of midsections created
    public int depth;

    public bool showPathWaypoints;
    public bool createNextSection;

    private List<List<Mesh>> junctionMeshes;
    private List<List<Mesh>> straightMeshes;

    public string[] junctionMeshNames;
    public string[] straightMeshNames;

    public Sky sky;
    public Material shMaterial;

    private void Start()
    {
        junctionMeshes = new List<List<Mesh>>();
        for (var i = 0; i < junctionMeshNames.Length; i++)
        {
            var extraCoefficients = new float[1];
            junctionMeshes.Add(loadMeshes(junctionMeshNames[i]));
        }

        straightMeshes = new List<List<Mesh>>();
        for (var i = 0; i < straightMeshNames.Length; i++)
        {
            var extraCoefficients = new float[1];
            straightMeshes.Add(loadMeshes(straightMeshNames[i]));
        }



        // Calculate these globally as they are not "stackable"
        // i.e the start section always spawns a junction,
        // the straight section always spawns a junction,
        // and the junction always spawns straights.
        var junctionDiag = Mathf.Sqrt(Mathf.Pow(tSizeJunc, 2) * 2);

        // With tSizeJunc 50, junctionDiag is about 70.71, so dJunc2Junc is about 25 + 35.36 =
        // 60.36.
        dJunc2Junc = tSizeJunc / 2.0f + (junctionDiag / 2.0f);

        dStraight2Straight = tSizeStraight;
        var straightDiag = Mathf.Sqrt(Mathf.Pow(tSizeStraight, 2) * 2);

        // With the defaults this is about 35.36 + 30.18 = 65.53, and dStraight2Junc below is about
        // 25 + 30.18 = 55.18.
        dJunc2Straight = (junctionDiag / 2.0f) + tSizeStraight / 2.0f;
        dStraight2Junc = tSizeJunc / 2.0f + tSizeStraight / 2.0f;



        // trash the original section after leaving
        var trash = createSection(
            currentOffset - new Vector2(0,
            tSizeStraight / 2.0f + tSizeJunc / 2.0f),
            -180.0f,
            "rear",
            WorldSectionType.Junction
        );
        // The rear junction sits half a straight plus half a junction behind the start, facing
        // -180. It goes straight into trash, so the first clearedSection() removes it.
        this.sectionTrash.Add(trash);

        var startSection = createSection(
            currentOffset,
            currentRotation,
            "start",
            WorldSectionType.Straight);

        // start history as a simple straight
        this.history.Add(new WorldSectionInfo(
            new GameObject[] { startSection },
            WorldSectionType.Straight
            ));


        // starting section
        this.currentSection = startSection;
        // History starts with a straight, so the first createNext builds a single straight exit.
        this.currentSectionType = WorldSectionType.Straight;

        // create the first exits
        createNext();
        // Half a straight forward, about 30.18 with the default size.
        this.container.transform.localPosition = new Vector3(0, 0, tSizeStraight * 0.5f);


        // This changes the template's renderers, so only copies made later in createSection
        // inherit the disabled state. Copies already made above keep theirs.
        if (!this.showPathWaypoints)
        {
            var disablers = this.pathContainer.GetComponentsInChildren<MeshRenderer>();
            for (var i = 0; i < disablers.Length; i++)
            {
                disablers[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// One section configuration: the SH mesh of the named resource, loaded as CarSHMesh loads
    /// its own.
    /// </summary>
    private List<Mesh> loadMeshes(string resourceName)
    {
        Mesh mesh = CarSHMesh.LoadMesh(resourceName, false);
        mesh.name = resourceName;
        return new List<Mesh> { mesh };
    }

    private void Update()
    {
        if (createNextSection)
        {
            // The flag resets itself, so each time it is set the track advances exactly one step.
            // Junctions always take the left branch here, because Straight is refused for junction
            // exits.
            createNextSection = false;
            if (currentSectionType == WorldSectionType.Straight)
            {
                pathChosen(PathChoice.Straight);
            }
            else
            {
                pathChosen(PathChoice.Left);
            }
        }
    }

    private void createNext()
    {
        // depth is bumped before exits are built, so their names carry the new depth, for example
        // "left3".
        this.depth++;

        var lastSection = this.history[this.history.Count - 1];

        // About 80% of new steps are straights and 20% junctions.
        if (Random.value > 0.2f)
        {
            this.nextSectionInfo = createSectionExits(lastSection.type, WorldSectionType.Straight);
        }
        else
        {
            this.nextSectionInfo = createSectionExits(lastSection.type, WorldSectionType.Junction);
        }
    }

    private WorldSectionInfo createSectionExits(
        WorldSectionType previousType,
        WorldSectionType newType)
    {
        // Create the section
        // Create the exits for the section


        Debug.Log("Creating section exits with new type : " + newType + ", previous type = " + previousType);

        WorldSectionInfo sectionInfo;

        if (previousType == WorldSectionType.Junction)
        {
            var dExit = newType == WorldSectionType.Junction ? this.dJunc2Junc : this.dJunc2Straight;

            // Offsets are subtracted because offsetForAngle points back along the heading. Left is
            // sections[0] and right is sections[1], which pathChosen relies on.
            this.exitL = createSection(currentOffset - offsetForAngle(currentRotation - 45.0f, dExit),
                currentRotation - 45.0f, "left" + depth,
                newType);

            this.exitR = createSection(currentOffset - offsetForAngle(currentRotation + 45.0f, dExit),
                currentRotation + 45.0f, "right" + depth,
                newType);




            sectionInfo = new WorldSectionInfo(
                new GameObject[] { exitL, exitR },
                newType);


            history.Add(sectionInfo);
        }
        else
        {
            // previous must have been a straight section

            var dExit = newType == WorldSectionType.Junction ? this.dStraight2Junc : this.dStraight2Straight;

            this.exitStraight = createSection(currentOffset - offsetForAngle(currentRotation, dExit),
                currentRotation, "straight" + depth,
                newType);

            sectionInfo = new WorldSectionInfo(
                new GameObject[] { exitStraight },
                newType);

            history.Add(sectionInfo);
        }

        return sectionInfo;
    }

    /// <summary>
    /// Builds one section at (location.x, 0, location.y), turned by rotation about y. It adds one
    /// child per mesh of a randomly picked configuration, plus a copy of pathContainer.
    /// </summary>
    GameObject createSection(Vector2 location, float rotation, string name, WorldSectionType type)
    {
        Debug.Log("creating section at " + location + " with rotation " + rotation + " name = " + name);

        // A container to contain the mesh chunks (floor, and all the pillars)
        var newSectionObject = new GameObject();

        // Select an appropriate section from the configurations
        List<Mesh> meshes;

        if (type == WorldSectionType.Junction)
        {
            var sectionIndex = Random.Range(0, this.junctionMeshes.Count);
            meshes = this.junctionMeshes[sectionIndex];
        }
        else
        {
            var sectionIndex = Random.Range(0, this.straightMeshes.Count);
            meshes = this.straightMeshes[sectionIndex];
        }



        // Set position and orientation
newSectionObject.transform.localPosition = new Vector3(location.x, 0, location.y);
        newSectionObject.transform.Rotate(new Vector3(0, rotation, 0));
        newSectionObject.SetActive(true);
        newSectionObject.name = name;

        // Create the chunks (floor, and all the pillars)
        for (var i = 0; i < meshes.Count; i++)
        {
            var meshObject = new GameObject();
            // Passing false keeps each chunk at the section's own origin and orientation.
            meshObject.transform.SetParent(newSectionObject.transform, false);

            meshObject.name = newSectionObject.name + i;

            var meshRenderer = meshObject.AddComponent<MeshRenderer>();
            meshRenderer.material = this.shMaterial;

            var meshFilter = meshObject.AddComponent<MeshFilter>();
            meshFilter.mesh = meshes[i];

            var chunkPatch = meshObject.AddComponent<SHMeshChunk>();
            chunkPatch.sky = this.sky;
        }

        // Passing false makes the copy's local transform come from the template, so the path lines
        // turn with the section.
        var sliceLine = Object.Instantiate(
            this.pathContainer,
            newSectionObject.transform,
            false
        );

        return newSectionObject;
    }

    /// <summary>
    /// Left keeps sections[0] and trashes sections[1], and Right does the reverse. Straight trashes
    /// nothing, since a straight has only one exit.
    /// </summary>
    public void pathChosen(PathChoice which)
    {
        // When a path is chosen, for junction destroy D else destroy B (no choice structure)
        // Always Create Next

        this.previousSection = this.currentSection;

        switch (which)
        {
            case PathChoice.Left:
                // offset is based on the direction travelled in
                this.currentOffset -=
                    offsetForChoice(currentSectionType, nextSectionInfo.type, PathChoice.Left);

                // The rotation changes only after the offset, because offsetForChoice reads
                // currentRotation and adds the turn itself.
                this.currentRotation -= 45.0f;

                // set current as next
                this.currentSection = nextSectionInfo.sections[0];
                // The type is overwritten only after offsetForChoice has used the type being left.
                this.currentSectionType = nextSectionInfo.type;

                // get rid of the previous prev
                this.sectionTrash.Add(nextSectionInfo.sections[1]);

                break;

            case PathChoice.Right:

                this.currentOffset -=
                    offsetForChoice(currentSectionType, nextSectionInfo.type, PathChoice.Right);
                this.currentRotation += 45.0f;

                // set current as next
                this.currentSection = nextSectionInfo.sections[1];
                this.currentSectionType = nextSectionInfo.type;

                // get rid of the previous previous
                this.sectionTrash.Add(nextSectionInfo.sections[0]);

                break;

            case PathChoice.Straight:

                this.currentOffset -=
                    offsetForChoice(currentSectionType, nextSectionInfo.type, PathChoice.Straight);

                // set current as next
                this.currentSection = nextSectionInfo.sections[0];
                this.currentSectionType = nextSectionInfo.type;

                break;

            default:
                break;
        }

        Debug.Log("current offset = " + currentOffset);

        // Build the next relative exit structure
        this.createNext();
    }

    /// <summary>
    /// Returns the vector pointing back along the heading, with the angle in degrees. Angle 0 and
    /// distance 10 give (0, -10), so subtracting it moves +10 along z. Angle 90 gives (-10, 0),
    /// which moves +x.
    /// </summary>
    public Vector2 offsetForAngle(float angle, float distance)
    {
        angle = angle + 270.0f;

        var x = Mathf.Cos(Mathf.Deg2Rad * angle) * -distance;
        var y = Mathf.Sin(Mathf.Deg2Rad * angle) * distance;

        var v3 = new Vector3(x, 0, y);

        return new Vector2(v3.x, v3.z);
    }

    public Vector2 offsetForChoice(
        WorldSectionType previousType,
        WorldSectionType newType,
        PathChoice direction)
    {
        if (previousType == WorldSectionType.Straight)
        {
            var destDist = newType == WorldSectionType.Straight ? this.dStraight2Straight : this.dStraight2Junc;

            if (direction == PathChoice.Straight)
                return offsetForAngle(this.currentRotation, destDist);
            return offsetForAngle(this.currentRotation + (direction == PathChoice.Left ? -45 : 45), this.dStraight2Junc);
        }
        else
        {
            // exiting from a Junction can only be L or R, exiting a straight can only be S.

            var destDist = newType == WorldSectionType.Junction ? this.dJunc2Junc : this.dJunc2Straight;

            // A junction only offers left and right exits, so a straight choice here is refused.
            if (direction == PathChoice.Straight) throw new UnityException("Tried to exit a Junction with path choice Straight - not allowed");

            return offsetForAngle(
                this.currentRotation + (direction == PathChoice.Left ? -45 : 45),
                destDist);
        }
    }

    /// <summary>
    /// Destroys everything queued, then queues the section just left. That section therefore
    /// survives until the next clear.
    /// </summary>
    public void clearedSection()
    {
        foreach (GameObject go in this.sectionTrash)
        {
            GameObject.Destroy(go);
        }

        this.sectionTrash.Clear();
        this.sectionTrash.Add(this.previousSection);
    }
}
