/*
 * Action that calls NavigateFrom on the shared navigator once and ends with success. While
 * quitting, it returns without ending.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

[Category("Input")]
public class NavigateFrom : ActionTask
{
    protected override void OnUpdate()
    {
        if (Global.quitting)
            return;

        Services.Navigator.NavigateFrom();

        EndAction(true);
    }
}
