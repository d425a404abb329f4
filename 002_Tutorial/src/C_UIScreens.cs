/*
 * Registers named UI screens in the root model and moves each through three flags: active, shown
 * and enabled. Modal screens form a stack. Activating a modal hides and disables the current modal
 * and pushes it. Deactivating the current modal pops back to the newest screen that is still
 * active and re-shows and re-enables it. While a modal is current, game time is held in modal
 * mode, and ModalOff runs once none is left. On and Off chain the steps in opposite orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Animator = UnityEngine.Animator;

public class C_UIScreens
{
    M_Root root;
    /// <summary>
    /// Topmost modal screen that is active, or null when no modal is up.
    /// </summary>
    M_UIScreen current;
    /// <summary>
    /// Modal screens covered by a later modal, newest on top.
    /// </summary>
    Stack<M_UIScreen> stack = new Stack<M_UIScreen>();

    public C_UIScreens(M_Root _root)
    {
        Services.UIScreens = this;
        root = _root;
        // Tooltip and tutorial are non-modal, so they overlay without touching current or the
        // stack.
        root.uiScreens.Add("tooltip", new M_TooltipScreen());
        root.uiScreens.Add("tutorial", new M_UIScreen());

        root.uiScreens.Add("gamemenu", new M_UIScreen { modal = true });
        root.uiScreens.Add("mainmenu", new M_UIScreen { modal = true });
        root.uiScreens.Add("settings", new M_UIScreen { modal = true });
        root.uiScreens.Add("dialog", new M_DialogScreen { modal = true });
        root.uiScreens.Add("mutations", new M_DialogScreen { modal = true });
        root.uiScreens.Add("help", new M_UIScreen { modal = true });
        root.uiScreens.Add("koth", new M_UIScreen { modal = true });
    }

    public void Reset(bool returnToMainMenu)
    {
        foreach (var key in root.uiScreens.Keys)
        {
            Off(key);
        }
        // Drops any stacked entries the Off calls left behind.
        stack.Clear();
        if (returnToMainMenu)
        {
            Services.Navigator.Command("game-menu");
            Services.Navigator.Command("main-menu");
        }
    }

    public void Activate(string name)
    {
        var screen = root.uiScreens[name];
        if (screen.active) return;

        // Only a modal displaces the current screen; a non-modal screen leaves it untouched.
        if (current != null && screen.modal)
        {
            current.Set(M_UIScreen._enabled, false);
            current.Set(M_UIScreen._shown, false);

            stack.Push(current);
        }

        screen.Set(M_UIScreen._active, true);
        if (screen.modal)
        {
            current = screen;
        }
        // Also runs when a non-modal screen is activated over a modal; ModalOn returns early if it
        // is already on.
        if (current != null)
        {
            Services.GameTime.ModalOn();
        }
    }

    public void Show(string name)
    {
        var screen = root.uiScreens[name];
        if (!screen.active || screen.shown) return;

        // A modal buried under another cannot be shown until it becomes current again.
        if (screen.modal && stack.Contains(screen) && screen != current) return;

        screen.Set(M_UIScreen._shown, true);
    }

    public void Enable(string name)
    {
        var screen = root.uiScreens[name];
        if (!screen.active || screen.enabled) return;

        if (screen.modal && stack.Contains(screen) && screen != current) return;

        screen.Set(M_UIScreen._enabled, true);
    }

    public void Deactivate(string name)
    {
        var screen = root.uiScreens[name];
        if (!screen.active) return;

        screen.Set(M_UIScreen._active, false);

        if (screen == current)
        {
            // Skips screens deactivated while buried. For example, with stack [A, B] and B
            // inactive, B is discarded and A resumes.
            while (stack.Count > 0 && !stack.Peek().active)
            {
                stack.Pop();
            }
            if (stack.Count > 0)
            {
                current = stack.Pop();
                current.Set(M_UIScreen._shown, true);
                current.Set(M_UIScreen._enabled, true);
            }
            else
            {
                current = null;
            }
        }

        // Also reached when a non-modal screen is deactivated with no modal up; ModalOff then
        // returns early unless modal is set.
        if (current == null)
        {
            Services.GameTime.ModalOff();
        }
    }

    public void Hide(string name)
    {
        var screen = root.uiScreens[name];
        if (!screen.shown) return;

        screen.Set(M_UIScreen._shown, false);
    }

    public void Disable(string name)
    {
        var screen = root.uiScreens[name];
        if (!screen.enabled) return;

        screen.Set(M_UIScreen._enabled, false);
    }

    public void On(string name)
    {
        Activate(name);
        Show(name);
        Enable(name);
    }

    public void Off(string name)
    {
        // Reverses On so a screen is disabled and hidden before it leaves the stack logic.
        Disable(name);
        Hide(name);
        Deactivate(name);
    }

    public void ShowAndEnable(string name)
    {
        Show(name);
        Enable(name);
    }

    public void DisableAndHide(string name)
    {
        Disable(name);
        Hide(name);
    }

    public void Toggle(string name)
    {
        // Decides by the active flag alone, so a screen that is active but hidden is turned off.
        if (root.uiScreens[name].active)
        {
            Off(name);
        }
        else
        {
            On(name);
        }
    }
}
