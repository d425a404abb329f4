using UnityEngine;

public class FullscreenControl : CheckboxControl
{
    protected override void Apply(bool a)
    {
        // The base call first stores value and sets originalValue, so SetFullscreen reads the
        // final state.
        base.Apply(a);
        if (!preview) SetFullscreen();
    }

    protected override void Discard(bool a)
    {
        base.Discard(a);
        if (preview) SetFullscreen();
    }

    private void SetFullscreen()
    {
        // The switch into fullscreen is done here at the current display resolution; otherwise
        // the window is switched back to windowed mode.
        if (value)
        {
            var resolution = Screen.currentResolution;
            Screen.SetResolution(resolution.width, resolution.height, true);
        }
        else
        {
            Screen.fullScreen = false;
        }
    }
}
