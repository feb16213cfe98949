using UnityEngine;

// Class that limits the rotation of
// this game object on track editing.
public class LimitRotation : MonoBehaviour
{
    public Vector2[] ValidRanges;
    private Quaternion lastGoodRotation;
    public bool DisallowRotation;

    private void Awake()
    {
        // Identity is the fallback if the first validation restores before any valid rotation was
        // seen.
        lastGoodRotation = Quaternion.identity;
    }

    // Calls ValidateRotation()
    // or if disallow rotation is active,
    // sets the rotation to identity.
    private void Start()
    {
        if (DisallowRotation)
        {
            transform.rotation = Quaternion.identity;
        }
        else
        {
            ValidateRotation(false);
        }

        // Rotation limits only apply during editing, so the component removes itself in battle or
        // menu demo.
        if (GameRuntime.GetBool(Const.BATTLE) || MenuDemoLogic.IsRunning)
            Destroy(this);
    }

    // Checks if the object was rotated by user input
    // during an edit.
    // If disallow rotation is true, force to last good rotation.
    // If not, validate.
    void Update()
    {
        // hasChanged is cleared after each correction so only new user edits trigger a check.
        if (TrackEditor.IsEditingMode && EditorAction.Current != null && transform.hasChanged)
        {
            if (DisallowRotation)
            {
                transform.rotation = lastGoodRotation;
            }
            else
            {
                ValidateRotation(true);
            }
            transform.hasChanged = false;
        }
    }

    // Cheeky...
    public void ForceRotationAfterUpdate()
    {
        if (DisallowRotation)
            transform.rotation = lastGoodRotation;
        else
            ValidateRotation(true);
    }

    // Gets the current rotation and checks
    // whether it is within a valid rotation range.
    // The boolean restores to last good rotation
    // or randomizes to a valid rotation.
    public void ValidateRotation(bool restoreLastGood = true)
    {
        float current = transform.rotation.eulerAngles.z;

        bool valid = false;
        // No ranges means any rotation is accepted.
        if (ValidRanges.Length == 0)
        {
            Debug.LogWarningFormat("No valid rotation ranges on {0}. Current Rotation: {1}", name, current);
            valid = true;
        }

        for (int i = 0; i < ValidRanges.Length; i++)
        {
            // Euler z is in 0 to 360, so ranges must use that span; a range crossing 0 must be
            // split in two.
            if (current >= ValidRanges[i].x &&
                current <= ValidRanges[i].y)
            {
                valid = true;
                break;
            }
        }

        if (valid)
        {
            lastGoodRotation = transform.rotation;
            return;
        }

        if (restoreLastGood)
        {
            transform.rotation = lastGoodRotation;
        }
        else
        {
            transform.rotation = ValidRandomRotation();
        }
    }

    private Quaternion ValidRandomRotation()
    {
        // Needs at least one range; an empty array makes Random.Range(0, 0) return 0 and indexing
        // throws.
        var range = ValidRanges[UnityEngine.Random.Range(0, ValidRanges.Length)];
        float value = UnityEngine.Random.Range(range.x, range.y);
        // Uses the quaternion x and y components, not Euler angles, as the x and y angles.
        return Quaternion.Euler(transform.rotation.x, transform.rotation.y, value);
    }
}
