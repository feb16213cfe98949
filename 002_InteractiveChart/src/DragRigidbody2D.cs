using UnityEngine;

/// <summary>
/// Drags a Rigidbody2D with a spring from a kinematic helper body that follows the pointer. The
/// OnMouse events need a collider on this object.
/// </summary>
public class DragRigidbody2D : MonoBehaviour {
    public float force = 600;
    public float damping = 6;

    private Transform jointTrans;
    private SpringJoint2D joint;
    private float dragDepth;

	//Runs when mouse down is clicked somewhere
	void OnMouseDown() {
        HandleInputBegin(Input.mousePosition);
	}

	void OnMouseUp() {
        HandleInputEnd(Input.mousePosition);
	}

    void OnMouseDrag() {
        HandleInput(Input.mousePosition);
    }

    public void HandleInputBegin(Vector3 screenPosition) {
        var touchWorldPos = Camera.main.ScreenToWorldPoint(screenPosition);
        var worldClickPos = (Vector2)new Vector3(touchWorldPos.x, touchWorldPos.y);
        jointTrans = AttachJoint(GetComponent<Rigidbody2D>(), worldClickPos);
    }

    public void HandleInput(Vector3 screenPosition) {
        if (jointTrans == null) {
            return;
        }

        Vector3 v3 = screenPosition;
        v3 = Camera.main.ScreenToWorldPoint(v3);
        // The helper is kinematic, so it is moved directly and the spring pulls the target after
        // it.
        jointTrans.position = v3;
    }

    public void HandleInputEnd(Vector3 screenPosition) {
        // Destroying the helper also removes its joint. This assumes HandleInputBegin ran first.
        Destroy(jointTrans.gameObject);
    }

	//Attach SpringJoint2D to the mouse cursor position
	Transform AttachJoint(Rigidbody2D rb, Vector2 attachmentPosition) {
		GameObject go = new GameObject("Attachment Point For " + rb.name);
		go.transform.position = attachmentPosition;

        var newRB = go.AddComponent<Rigidbody2D>();
        newRB.isKinematic = true;
        joint = go.AddComponent<SpringJoint2D>();
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedBody = rb;
            
        // joints are based on local points, not world space points
        joint.connectedAnchor = rb.transform.InverseTransformPoint(attachmentPosition);

        joint.autoConfigureDistance = false;
        joint.dampingRatio = 20f;
        // Distance 0 pulls the grabbed point onto the helper.
        joint.distance = 0;

		return go.transform;
	}

    // Draw the connection between the anchored object and the mouse the object
    void OnDrawGizmos() {
        if (this.joint != null) {
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(joint.connectedAnchor, Vector3.one * 0.4f);
            Gizmos.DrawCube(joint.anchor, Vector3.one * 0.4f);

            // this gizmo line shows the spring visually
            Gizmos.DrawLine(joint.anchor, joint.connectedAnchor);
        } 
    }
}
