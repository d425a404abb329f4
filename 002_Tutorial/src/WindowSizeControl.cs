/*
 * Offers window sizes that are whole multiples of Const.Width by Const.Height and fit the current
 * display, largest first. The chosen size is applied as a windowed resolution unless the
 * fullscreen setting is on. On load it reads the saved size from root settings and applies it
 * right away.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindowSizeControl : TextSwitchStringControl<WindowSize>
{
    public override void OnRootLoaded(M_Root root)
    {
        base.OnRootLoaded(root);
        
        originalIndex = index = values.IndexOf(root.settings.windowSize);
        if (index == -1) originalIndex = index = GetDefaultIndex(root.settings.windowSize);
        
        SetResolution();
    }
    
    protected override void Init()
    {
        keys = new List<string>();
        values = new List<WindowSize>();
        
        var resolution = Screen.currentResolution;
        var i = 1;
        while (true)
        {
            var width = Const.Width * i;
            var height = Const.Height * i;
            // Stops at the first multiple that exceeds the display in either dimension. If
            // multiples 1 to 3 fit, the list reads 3×, 2×, 1× after the reversal.
            if (width > resolution.width || height > resolution.height) break;
            
            keys.Add($"{width}x{height}");
            values.Add(new WindowSize { width = width, height = height });
            i++;
        }
        
        keys.Reverse();
        values.Reverse();
    }
    
    protected override int GetDefaultIndex(WindowSize res)
    {
        // Both callers set index to -1 first, so they get the second-largest size when there are
        // at least two, otherwise the largest.
        return index > -1 ? index : values.Count > 1 ? 1 : 0;
    }
    
    protected override void Apply(bool a)
    {
        base.Apply(a);
        if (!preview) SetResolution();
    }

    protected override void Discard(bool a)
    {
        base.Discard(a);
        if (preview) SetResolution();
    }

    private void SetResolution()
    {
        if (!Services.Settings.Get(M_Settings._fullScreen))
        {
            Screen.SetResolution(values[index].width, values[index].height, false);
        }
    }

    public void SetFullscreen(bool value)
    {
        gameObject.SetActive(!value);
    }
}
