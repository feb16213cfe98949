#pragma warning disable 0219
#pragma warning disable 0618
#pragma warning disable 0649
#if UNITY_5
#region Assembly Rewired_Windows.dll
internal partial class JoystickInputManager:Rewired.PlatformInputManager,IInputDeviceManager
{
partial class JoystickButtonState: System.IDisposable
{
void ResetState(ButtonReportData data)
{
if(data==null)
return;
System.Array.Clear(data.buttons,0,128);
System.Array.Clear(data.sliders,0,2);
data.axisX=0;
data.axisY=0;
data.axisZ=0;
data.rotationX=0;
data.rotationY=0;
data.rotationZ=0;
data.velocityX=0;
data.velocityY=0;
data.velocityZ=0;
System.Array.Clear(data.velocitySliders,0,2);
data.angularVelocityX=0;
data.angularVelocityY=0;
data.angularVelocityZ=0;
for(int i=0;i<2;i++)
data.povs[i]=-1;
data.accelerationX=0;
data.accelerationY=0;
data.accelerationZ=0;
System.Array.Clear(data.accelerationSliders,0,2);
data.angularAccelerationX=0;
data.angularAccelerationY=0;
data.angularAccelerationZ=0;
System.Array.Clear(data.forceSliders,0,2);
data.forceX=0;
data.forceY=0;
data.forceZ=0;
data.torqueX=0;
data.torqueY=0;
data.torqueZ=0;
}
public void Dispose()
{
ReleaseResources(true);
System.GC.SuppressFinalize(this);
}
~JoystickButtonState()
{
ReleaseResources(false);
}
protected virtual void ReleaseResources(bool disposing)
{
if(disposed)
return;
if(disposing)
DisableUpdates();
if(InputThreadManager.InputThread!=null)
InputThreadManager.InputThread.ThreadUpdateEvent-=OnThreadUpdate;
disposed=true;
}
}
class ButtonReportFrame
{
ButtonReportData state;
InputState snapshotBuffer;
int rangeMin;
int rangeMax;
int zeroPoint;
float timeout;
public ButtonReportData State
{
get{return state;}
}
public static ButtonReportFrame
Create(ButtonReportFrame source,ButtonReportData state)
{
if(source==null||state==null)
return null;
return new ButtonReportFrame(source,state);
}
public ButtonReportFrame(ButtonReportData state,int axisMin,int axisMax,int axisZero,float eventTimeout)
:this(axisMin,axisMax,axisZero,eventTimeout)
{
snapshotBuffer=new InputState(state);
this.state=new ButtonReportData();
}
ButtonReportFrame(ButtonReportFrame source,ButtonReportData state)
:this(state,source.rangeMin,source.rangeMax,source.zeroPoint,
source.timeout)
{
CopyFrom(source);
}
ButtonReportFrame(int axisMin,int axisMax,int axisZero,float axisTimeout)
{
rangeMin=axisMin;
rangeMax=axisMax;
zeroPoint=axisZero;
timeout=axisTimeout;
}
public void Apply(float time)
{
snapshotBuffer.CalculateDelta(time);
if(!snapshotBuffer.IsReady)
{
if(time>=snapshotBuffer.TimeWindow+timeout)
state.Clear();
return;
}
ButtonReportData output=snapshotBuffer.OutputState;
ButtonReportData source=snapshotBuffer.SourceState;
for(int i=0;i<state.buttons.Length;i++)
state.buttons[i]=source.buttons[i];
state.axisX=RemapAxis(output.axisX);
state.axisY=RemapAxis(output.axisY);
state.axisZ=RemapAxis(output.axisZ);
state.rotationX=RemapAxis(output.rotationX);
state.rotationY=RemapAxis(output.rotationY);
state.rotationZ=RemapAxis(output.rotationZ);
for(int i=0;i<state.sliders.Length;i++)
state.sliders[i]=RemapAxis(output.sliders[i]);
state.velocityX=RemapAxis(output.velocityX);
state.velocityY=RemapAxis(output.velocityY);
state.velocityZ=RemapAxis(output.velocityZ);
for(int i=0;i<state.velocitySliders.Length;i++)
state.velocitySliders[i]=RemapAxis(output.velocitySliders[i]);
state.angularVelocityX=RemapAxis(output.angularVelocityX);
state.angularVelocityY=RemapAxis(output.angularVelocityY);
state.angularVelocityZ=RemapAxis(output.angularVelocityZ);
for(int i=0;i<state.povs.Length;i++)
state.povs[i]=source.povs[i];
state.accelerationX=RemapAxis(output.accelerationX);
state.accelerationY=RemapAxis(output.accelerationY);
state.accelerationZ=RemapAxis(output.accelerationZ);
for(int i=0;i<state.accelerationSliders.Length;i++)
state.accelerationSliders[i]=RemapAxis(output.accelerationSliders[i]);
state.angularAccelerationX=RemapAxis(output.angularAccelerationX);
state.angularAccelerationY=RemapAxis(output.angularAccelerationY);
state.angularAccelerationZ=RemapAxis(output.angularAccelerationZ);
for(int i=0;i<state.forceSliders.Length;i++)
state.forceSliders[i]=RemapAxis(output.forceSliders[i]);
state.forceX=RemapAxis(output.forceX);
state.forceY=RemapAxis(output.forceY);
state.forceZ=RemapAxis(output.forceZ);
state.torqueX=RemapAxis(output.torqueX);
state.torqueY=RemapAxis(output.torqueY);
state.torqueZ=RemapAxis(output.torqueZ);
}
public void CopyFrom(ButtonReportFrame other)
{
state.CopyFrom(other.state);
snapshotBuffer.CopyFrom(other.snapshotBuffer);
rangeMin=other.rangeMin;rangeMax=other.rangeMax;zeroPoint=other.zeroPoint;
timeout=other.timeout;
}
int RemapAxis(int value)
{
return Rewired.Utils.MathTools.ValueInNewRange(value,rangeMin,rangeMax,-65535,65535);
}
}
partial class InputState
{
float ElapsedTime;
ButtonReportData Current;
ButtonReportData Previous;
ButtonReportData Delta;
bool HasChanges;
float ChangeTime;
public ButtonReportData SourceState
{
get{return Current;}
}
public ButtonReportData OutputState
{
get{return Delta;}
}
public bool IsReady
{
get{return HasChanges;}
}
public float TimeWindow
{
get{return ChangeTime;}
}
public InputState(ButtonReportData sourceState)
{
Current=sourceState;
Previous=new ButtonReportData();
Delta=new ButtonReportData();
}
}
}
#endregion
#endif
