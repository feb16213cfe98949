using UnityEngine;

/// <summary>
/// A prop with a rigidbody that cars may push around during a test drive in the track editor; when
/// the test drive ends it is put back where it stood, at rest.
/// </summary>
public class TestDriveable : MonoBehaviour
{
    public Rigidbody Rb;

    private Vector3 startPosition;
    private Quaternion startRotation;
    private bool isTestDriving;

    void Awake()
    {
        if (Rb == null)
            Rb = GetComponent<Rigidbody>();
        Msg.SubscribeBool("msg.on_ed_test_drive", OnTestDrive);
    }

    void OnDestroy()
    {
        Msg.UnsubscribeBool("msg.on_ed_test_drive", OnTestDrive);
    }

    private void OnTestDrive(bool isTestDrive, bool isAi)
    {
        if (isTestDrive)
        {
            startPosition = transform.position;
            startRotation = transform.rotation;
            isTestDriving = true;
        }
        else if (isTestDriving)
        {
            transform.position = startPosition;
            transform.rotation = startRotation;
            InitializePostTestDrive();
        }
    }

    /// <summary>
    /// Leaves the prop at rest where it stands, with no test drive pose to go back to.
    /// </summary>
    public void InitializePostTestDrive()
    {
        isTestDriving = false;
        Rb.velocity = Vector3.zero;
        Rb.angularVelocity = Vector3.zero;
    }
}
