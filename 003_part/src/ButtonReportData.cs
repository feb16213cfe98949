/// <summary>
/// One joystick state as DirectInput reads it: 128 buttons, then the position, velocity,
/// acceleration and force axes, each group with its pair of sliders, and two hats (-1 when
/// centred).
/// </summary>
internal class ButtonReportData {
    public readonly bool[] buttons = new bool[128];
    public int axisX;
    public int axisY;
    public int axisZ;
    public int rotationX;
    public int rotationY;
    public int rotationZ;
    public readonly int[] sliders = new int[2];
    public int velocityX;
    public int velocityY;
    public int velocityZ;
    public readonly int[] velocitySliders = new int[2];
    public int angularVelocityX;
    public int angularVelocityY;
    public int angularVelocityZ;
    public readonly int[] povs = { -1, -1 };
    public int accelerationX;
    public int accelerationY;
    public int accelerationZ;
    public readonly int[] accelerationSliders = new int[2];
    public int angularAccelerationX;
    public int angularAccelerationY;
    public int angularAccelerationZ;
    public readonly int[] forceSliders = new int[2];
    public int forceX;
    public int forceY;
    public int forceZ;
    public int torqueX;
    public int torqueY;
    public int torqueZ;

    public void CopyFrom(ButtonReportData other) {
        System.Array.Copy(other.buttons, buttons, buttons.Length);
        axisX = other.axisX; axisY = other.axisY; axisZ = other.axisZ;
        rotationX = other.rotationX; rotationY = other.rotationY; rotationZ = other.rotationZ;
        System.Array.Copy(other.sliders, sliders, sliders.Length);
        velocityX = other.velocityX; velocityY = other.velocityY; velocityZ = other.velocityZ;
        System.Array.Copy(other.velocitySliders, velocitySliders, velocitySliders.Length);
        angularVelocityX = other.angularVelocityX; angularVelocityY = other.angularVelocityY; angularVelocityZ = other.angularVelocityZ;
        System.Array.Copy(other.povs, povs, povs.Length);
        accelerationX = other.accelerationX; accelerationY = other.accelerationY; accelerationZ = other.accelerationZ;
        System.Array.Copy(other.accelerationSliders, accelerationSliders, accelerationSliders.Length);
        angularAccelerationX = other.angularAccelerationX; angularAccelerationY = other.angularAccelerationY; angularAccelerationZ = other.angularAccelerationZ;
        System.Array.Copy(other.forceSliders, forceSliders, forceSliders.Length);
        forceX = other.forceX; forceY = other.forceY; forceZ = other.forceZ;
        torqueX = other.torqueX; torqueY = other.torqueY; torqueZ = other.torqueZ;
    }

    /// <summary>
    /// Back to rest: nothing pressed, every axis 0, the hats centred.
    /// </summary>
    public void Clear() {
        CopyFrom(Rest);
    }

    private static readonly ButtonReportData Rest = new ButtonReportData();
}
