/*
 * Fills the option switch with the language service's names, using each dictionary key as both
 * label key and stored value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LanguageControl : TextSwitchStringControl<string>
{
    protected override void Init()
    {
        var names = BaseServices.Language.GetLanguageNames();
        
        keys = new List<string>(names.Keys);
        values = new List<string>(names.Keys);
    }
}
