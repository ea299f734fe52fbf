/// <summary>
/// How a screenshot is taken, and whether it waits for the end of the frame.
/// </summary>
public enum CaptureMethod
{
    AppCapture_Asynch,
    AppCapture_Synch,
    ReadPixels_Asynch,
    ReadPixels_Synch,
    RenderToTex_Asynch,
    RenderToTex_Synch
}
