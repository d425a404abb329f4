/*
 * Shows the localised help title and body, rebuilding both on every activation and every language
 * change. The screen is marked not ready until the title setter reports completion, which then
 * shows and enables the help screen.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public class V_HelpScreen : V_UIScreen
{
    public TextSetter tmpTitle;
    public TextSetter tmpText;

    protected override void OnAfterRootLoaded(M_Root root)
    {
        BaseServices.Language.Subscribe(iso => OnAfterActivation());
    }

    protected override void OnAfterActivation()
    {
        readyToshow = false;

        tmpTitle.SetText(TextUtils.HandleText(BaseServices.Language.Get("Help.Title"), out var titlePV), AfterTextSetter);
        tmpText.SetText(TextUtils.HandleText(BaseServices.Language.Get("Help.Body"), out var textPV));
    }

    private void AfterTextSetter()
    {
        readyToshow = true;

        // Once it's ready show it
        Services.UIScreens.ShowAndEnable("help");
    }
}
