/*
 * Switches large numbers of static objects on and off depending on whether any race camera is
 * close to the 50-unit grid cell they sit in. Objects register through Add and Remove, which keep
 * each cell's list, the object-to-cell map and a per-cell visibility flag in step. Once Start
 * allows it, Update keeps calling TryToInitialize until there are at least 100 objects, the
 * cameras are captured, track generation and collider updates are done and a five-second delay has
 * run out. After that, every frame measures each cell against the cameras and toggles whole cells,
 * hiding at most one cell per frame while showing is never held back.
 */
using System.Collections.Generic;
using UnityEngine;

// Script used to optimize activeness on
// large amounts of static objects.
// Works by dividing the world up
// in 50x50 grid elements.
public class ObjectGrid : MonoBehaviour
{
    // Grid dictionary & containers.
    private Dictionary<Position, List<GameObject>> grid = new Dictionary<Position, List<GameObject>>();
    /// <summary>
    /// Remembers the cell each object was filed under, so Remove finds the right list even after
    /// the object has moved.
    /// </summary>
    private Dictionary<GameObject, Position> ObjectPositions = new Dictionary<GameObject, Position>();
    /// <summary>
    /// Every new cell starts as visible, matching objects that are active when added.
    /// </summary>
    private Dictionary<Position, bool> visibilities = new Dictionary<Position, bool>();

    // Size of each grid element
    private const int SectionSize = 50;

    // Checks whether this object is initialized.
    private bool hasInstance = false;
    private bool isInitialized;
    /// <summary>
    /// Set only in Start; while false, Add and Remove ignore all calls and Update never
    /// initializes.
    /// </summary>
    private bool canInitialize;
    /// <summary>
    /// Static reference set and cleared by OnEnable and OnDisable.
    /// </summary>
    private static ObjectGrid instance;

    // Visual debugging
    private void OnDrawGizmos()
    {
        // Draws nothing until the grid is actually running.
        if (!canInitialize || !isInitialized)
            return;

        foreach (KeyValuePair<Position, bool> keyValuePair in visibilities)
        {
            if (keyValuePair.Value)
            {
                Gizmos.color = Color.green;
                foreach (GameObject gameObject in grid[keyValuePair.Key])
                {
                    Gizmos.DrawSphere(gameObject.transform.position, 1f);
                }
            }
            else
            {
                Gizmos.color = Color.red;
            }
            // Boxes are 45 units wide inside 50-unit cells, leaving a visible gap between
            // neighbours.
            Gizmos.DrawWireCube(new Vector2(keyValuePair.Key.x * SectionSize, keyValuePair.Key.y * SectionSize), new Vector3(45f, 45f, 1f));
        }

        // Only the single-camera case draws its view circle.
        if (camCount == 1)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(p1camPos, p1camSize);
        }
    }

    // Add to grid
    public void Add(GameObject obj)
    {
        if (!canInitialize)
            return;

        // Counted even while optimization has not started; TryToInitialize waits for this to reach
        // 100.
        objectCount++;
        // Cells are keyed by the object's position at registration time.
        Position pos = Position.FromVector3(obj.transform.position);
        List<GameObject> list;
        if (grid.TryGetValue(pos, out list))
        {
            list.Add(obj);
        }
        else
        {
            List<GameObject> value = new List<GameObject>
            {
                obj
            };
            // A new cell is also appended to gridKeys, which Update walks by index up to
            // gridKeyCount.
            grid[pos] = value;
            gridKeys.Add(pos);
            gridKeyCount++;
            visibilities[pos] = true;
        }
        // Dictionary.Add throws if the same object is added twice without a Remove in between.
        ObjectPositions.Add(obj, pos);
    }

    // Remove from grid
    public void Remove(GameObject obj)
    {
        if (!canInitialize)
            return;

        objectCount--;
        Position posCurrent = Position.FromVector3(obj.transform.position);
        Position posMemory;
        // Unknown objects are ignored from here on.
        if (!ObjectPositions.TryGetValue(obj, out posMemory))
            return;

        // The remembered cell wins over the current position, since the object is filed under the
        // cell it had when added.
        if (posCurrent != posMemory)
            posCurrent = posMemory;

        ObjectPositions.Remove(obj);

        List<GameObject> list;
        if (grid.TryGetValue(posCurrent, out list))
        {
            // The cell key stays in grid and gridKeys even when its list becomes empty.
            list.Remove(obj);
        }
    }

    // Start
    private void Start()
    {
        raceCameras = RaceCameras.Instance;
        // Needs race cameras, GetBool(Const.BATTLE) to be true, and RaceMode.IsBattle to be false.
        canInitialize = raceCameras != null && GameRuntime.GetBool(Const.BATTLE) && !RaceMode.IsBattle;
    }

    // Setup cameras
    private void TryToInitialize()
    {
        // Enough to optimize
        if (objectCount < 100)
            return;

        // The first call that gets past the object count only captures cameras and returns, so
        // setup and the wait below happen on different frames.
        if (cameras == null)
        {
            // Setup camera references
            CameraFollow[] cams = raceCameras.Cameras;
            int cameraCount = cams.Length;
            // With no cameras, this is retried on the next frame.
            if (cameraCount == 0)
                return;

            cameras = new Camera[cameraCount];
            cameraPositions = new Vector3[cameraCount];
            cameraSizes = new float[cameraCount];

            for (int i = 0; i < cameraCount; i++)
                cameras[i] = cams[i].Cam;

            camCount = cameraCount;
            if (camCount == 1)
                p1cam = cameras[0];

            // Widens the reach by the landscape aspect ratio, clamped to at least 1, times 2.6; at
            // 1920x1080 this is about 1.78 × 2.6 ≈ 4.62.
            screenAspect = Mathf.Max(1, (float)Screen.width / Screen.height) * 2f * 1.3f;
            return;
        }

        // Waits while the track is being generated or loaded and until the road collider pieces
        // have been updated.
        if (GenerateTrack.IsGeneratingOrLoading || !RoadCreator.ColliderPiecesUpdated)
            return;

        // Optimize as quickly as possible
        if (timeTillStartOptimize > 0)
        {
            // Counts down the five-second delay from timeTillStartOptimize, one frame at a time.
            timeTillStartOptimize -= Time.deltaTime;
            return;
        }

        isInitialized = true;
    }

    // Optimize activeness
    private void Update()
    {
        // Until initialized, Update only drives TryToInitialize and touches no objects.
        if (!isInitialized)
        {
            if (canInitialize)
                TryToInitialize();

            return;
        }

        hiddenSomethingThisFrame = false;
        // A single camera uses the p1cam fields, and CameraCanSee is passed -1 to read them.
        if (camCount == 1)
        {
            p1camPos = p1cam.transform.position;
            float size = p1cam.orthographicSize;
            if (size < 12)
                size = 12;

            // The orthographic size is floored at 12, so with the 1080p factor a zoomed-in camera
            // still reaches about 12 × 4.62 ≈ 55 units.
            p1camSize = size * screenAspect;
        }
        else
        {
            for (int i = 0; i < camCount; i++)
            {
                Camera cam = cameras[i];
                cameraPositions[i] = cam.transform.position;
                float s = cam.orthographicSize;
                if (s < 12)
                    s = 12;

                cameraSizes[i] = s * screenAspect;
            }
        }

        // Every registered cell is checked each frame, including empty ones.
        for (int i = 0; i < gridKeyCount; i++)
            HideOrShow(gridKeys[i]);
    }

    // Changes state for this grid element.
    private void HideOrShow(Position gridElement)
    {
        bool isVisible = false;
        if (camCount == 1)
        {
            // The single-camera path skips the loop and reads the cached p1cam values.
            isVisible = CameraCanSee(-1, gridElement);
        }
        else
        {
            for (int i = 0; i < camCount; i++)
            {
                if (CameraCanSee(i, gridElement))
                {
                    isVisible = true;
                    break;
                }
            }
        }
        // A cell counts as visible if any camera reaches it.
        ToggleGridElement(gridElement, isVisible);
    }

    /// <summary>
    /// Before a cell is hidden, objects that have moved out of it are refiled under their current
    /// cell, so they are not switched off with a cell they no longer occupy.
    /// </summary>
    private void VerifyLocations(Position gridElement)
    {
        List<GameObject> list = grid[gridElement];
        for (int i = 0; i < list.Count; i++)
        {
            GameObject gameObject = list[i];
            RelocateIfNecesary(gameObject, gridElement, i);
        }
        // Relocation runs after the scan because Remove and Add change the list being scanned.
        for (int i = 0; i < pendingRelocation.Count; i++)
        {
            GameObject gameObject = pendingRelocation[i];
            // Remove followed by Add decrements and re-increments objectCount, and can create a
            // new visible cell.
            Remove(gameObject);
            Add(gameObject);
        }
        pendingRelocation.Clear();
    }

    private void RelocateIfNecesary(GameObject ob, Position gridElement, int i)
    {
        if (Position.FromVector3(ob.transform.position) != gridElement)
            pendingRelocation.Add(ob);
    }

    private void ToggleGridElement(Position gridElement, bool visible)
    {
        // Cells whose state is unchanged cost nothing further.
        bool wasVisible = visibilities[gridElement];
        if (wasVisible == visible)
            return;

        // Relocation is only needed when a cell is about to be hidden.
        if (wasVisible && !visible)
        {
            VerifyLocations(gridElement);
        }

        // A second hide in the same frame is skipped and its flag stays true, so the same cell is
        // tried again next frame; showing is never skipped.
        if (visible || !hiddenSomethingThisFrame)
        {
            List<GameObject> list = grid[gridElement];
            for (int i = 0; i < list.Count; i++)
                list[i].SetActive(visible);

            visibilities[gridElement] = visible;

            // Optimization: don't deactivate two grid elements
            // on the same frame as this helps alleviate stutters.
            if (!visible)
                hiddenSomethingThisFrame = true;
        }
    }

    // Returns whether the specified camera can see this object.
    private bool CameraCanSee(int i, Position pos)
    {
        float camSize;
        Vector3 camPos;
        if (i == -1)
        {
            camPos = p1camPos;
            camSize = p1camSize;
        }
        else
        {
            camPos = cameraPositions[i];
            camSize = cameraSizes[i];
        }

        // Distance is measured to the cell centre, so a cell counts as seen when its centre lies
        // within the camera's reach.
        float dX = camPos.x - (float)pos.x * SectionSize;
        float dY = camPos.y - (float)pos.y * SectionSize;
        // Compared squared to avoid a square root; for example a camera at (30, 40) against cell
        // (0, 0) has distance 50, which is inside a reach of about 55.
        return ((dX * dX) + (dY * dY)) < (camSize * camSize);
    }

    private List<Position> gridKeys = new List<Position>();
    private RaceCameras raceCameras;
    private Camera[] cameras;
    private Camera p1cam;
    private Vector3 p1camPos;
    private float p1camSize;
    private Vector3[] cameraPositions;
    private float[] cameraSizes;
    private int camCount, gridKeyCount, objectCount;
    private float screenAspect;
    /// <summary>
    /// Seconds counted down by TryToInitialize before the grid starts.
    /// </summary>
    private float timeTillStartOptimize = 5;
    private bool hiddenSomethingThisFrame;
    private List<GameObject> pendingRelocation = new List<GameObject>();
    private const int minOrthoSize = 12;

    // Details
    private struct Position : System.IEquatable<Position>
    {
        public readonly int x;
        public readonly int y;

        public Position(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Rounds to the nearest cell, so each cell covers ±25 units around its centre; (74, -26)
        /// gives 1.48 and -0.52, which round to cell (1, -1).
        /// </summary>
        public static Position FromVector3(Vector3 pos)
        {
            int x = Mathf.RoundToInt(pos.x / SectionSize);
            // Only x and y are used, since the grid lies in the 2D plane.
            int z = Mathf.RoundToInt(pos.y / SectionSize);
            return new Position(x, z);
        }

        public static bool operator ==(Position lhs, Position rhs)
        {
            return lhs.x == rhs.x && lhs.y == rhs.y;
        }

        public static bool operator !=(Position lhs, Position rhs)
        {
            return lhs.x != rhs.x || lhs.y != rhs.y;
        }

        public override bool Equals(object other)
        {
            if (!(other is Position))
                return false;

            return Equals((Position)other);
        }

        public bool Equals(Position other)
        {
            return this.x == other.x && this.y == other.y;
        }

        public override int GetHashCode()
        {
            // The shift binds tighter than XOR, so this is x ^ (y << 2).
            return this.x.GetHashCode() ^ this.y.GetHashCode() << 2;
        }

        public override string ToString()
        {
            return string.Format("[Position({0}:{1})]", x, y);
        }
    }

    private void OnEnable()
    {
        instance = this;
        hasInstance = true;
    }

    private void OnDisable()
    {
        hasInstance = false;
        instance = null;
    }
}
