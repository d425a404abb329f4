/*
 * Runs branching dialogs. StartDialog(name) builds controllers from the dialog's events, applies
 * them and then shows the dialog. For each choice and each of its outcomes, it prepares
 * controllers in model.nextEventControllers, indexed first by choice and then by outcome. Choose
 * picks one outcome at random, weighted by the choice's cumulative sums, applies that outcome's
 * controllers and continues into it. A dialog without outcomes closes the screen. Names passed to
 * StartDialog while another dialog is current are queued, and Close starts the next one.
 */
using System;
using System.Collections.Generic;
using Dialogs.Events;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Random = System.Random;

public class C_Dialogs
{
	private M_Dialogs model;
	private M_DialogScreen dialogScreen;

	//------------------------------------------------------------------------------------------------------------

	public C_Dialogs(M_Dialogs _model, M_UIScreen _dialogScreen)
		: this(_model, _dialogScreen, false)
	{
		model.current = null;
		model.nextEventControllers = null;
		model.queue.Clear();
	}

	public C_Dialogs(M_Dialogs _model, M_UIScreen _dialogScreen, bool fromSave)
	{
		// Registers itself as the global dialogs service, replacing any earlier instance.
		Services.Dialogs = this;

		model = _model;
		dialogScreen = (M_DialogScreen)_dialogScreen;

		var options = Global.Root.settings;

		options.Get<string>(M_Settings._twoLetterISOLanguageName).Subscribe(OnLanguageChange);
	}

	//------------------------------------------------------------------------------------------------------------

	public bool StartDialog(string name)
{
    // While a dialog is open, the name is queued and true is returned; Close starts it later.
    if (model.current != null)
    {
        model.queue.Enqueue(name);
        return true;
    }

    InitVariables();

    M_Dialog dialog = model.dialogDictionary[name];

    // The dialog's own events are prepared as choice 0 and applied before it opens. If any of them
    // is disabled, nothing is applied and false is returned.
    var (preparedEvents, valid, _) = PrepareEvents(dialog.events, 0);
    if (!valid)
        return false;

		ApplyEvents(preparedEvents);

    if (!StartDialog(dialog))
        return false;

    return true;
}

	public void ContinueDialog()
	{
		dialogScreen.Set(M_DialogScreen._dialog, model.current);
		Services.Navigator.Command("dialog");
	}

	public void Choose(int num, bool fromKeyboard = false)
	{
		// Keyboard input is a position among the visible buttons and is translated to a choice
		// index first.
		if (fromKeyboard)
			num = GetIndex(num);

		// Choice indices past the end are ignored, and so are disabled choices.
		if (model.current.choices.Length - 1 < num)
			return;

		if (!model.current.enableds[num])
			return;

		Services.UIScreens.DisableAndHide("dialog");

		// Хак для функционала Deus Ex
		if (model.current.weightSums[num] == 0)
		{
			Close();
			return;
		}

		// The first outcome whose cumulative sum exceeds r is chosen. For example, with cSums {3,
		// 10}, r = 2 picks outcome 0 and r = 5 picks outcome 1.
		float r = Global.rnd.Next(model.current.weightSums[num]);
		int cNum;
		for (cNum = 0; cNum < model.current.cSums[num].Length; cNum++)
			if (r < model.current.cSums[num][cNum])
				break;

		ApplyEvents(model.nextEventControllers[num][cNum]);

		// The applied events may have closed the dialog, in which case there is nothing to
		// continue into.
		if (this.model.current == null)
			return;

		StartDialog(model.current.outcomes[num][cNum]);
	}

	//------------------------------------------------------------------------------------------------------------

	/// <summary>
	/// Транслирует индекс выбора игрока в актуальный индекс кнопки на UI.
	/// </summary>
	/// <param name="num">Индекс, на который указывает игрок</param>
	private int GetIndex(int num)
	{
		// A choice has a UI button if it is enabled or not hidden. Example: enableds {true, false,
		// true} with hiddens {false, true, false} maps key 1 to choice 2. If no button matches,
		// int.MaxValue is returned, and Choose rejects it with its length check.
		int uiIndex = 0;
		int modelIndex = num;

		num = int.MaxValue;

		for (int i = 0; i < model.current.enableds.Length; i++)
		{
			if (model.current.enableds[i] || !model.current.hiddens[i])
				uiIndex++;

			if (modelIndex == uiIndex - 1)
			{
				num = i;
				break;
			}
		}

		return num;
	}

	//------------------------------------------------------------------------------------------------------------

	private bool StartDialog(M_Dialog dialog)
{
    // A dialog with outcomes is shown; one without outcomes ends the conversation.
    if (dialog.outcomes != null)
    {
        // false means no choice is usable, so the dialog is not shown.
        if (!PrepareEvents(dialog))
            return false;

        model.current = dialog;

        // Setting default before the dialog changes the value twice, so the screen rebuilds even
        // when the same dialog object is set again.
        dialogScreen.Set(M_DialogScreen._dialog, default(M_Dialog));
        dialogScreen.Set(M_DialogScreen._dialog, dialog);

        if (V_Minimap.isMaximized)
            Services.Navigator.Command("back");
        Services.Navigator.Command("force-default");
        Services.Navigator.Command("dialog");
    }
    else
    {
        Close();

        // Эта проверка нужна только для диалога "Победа".
        Services.Player.CheckEndGame();
    }

    return true;
}


	private bool PrepareEvents(M_Dialog dialog)
	{
		// A choice is disabled if any event in any of its outcomes is disabled, and hidden if any
		// event reports hidden. A null outcome list counts as usable and leaves that choice's
		// controllers null. The result is true if at least one choice is usable.
		model.nextEventControllers = new C_Event[dialog.outcomes.Length][][];

		dialog.enableds = new bool[dialog.outcomes.Length];
		dialog.hiddens = new bool[dialog.outcomes.Length];

		bool valid = false;
		for (int i = 0; i < dialog.outcomes.Length; i++)
		{
			dialog.enableds[i] = true;
			dialog.hiddens[i] = false;

			M_Dialog[] _out = dialog.outcomes[i];

			// Вариант диалога выбора.
			if (_out == null)
			{
				valid = true;
			}
			// Вариант перехода на другой диалог.
			else
			{
				model.nextEventControllers[i] = new C_Event[_out.Length][];

				for (int j = 0; j < dialog.outcomes[i].Length; j++)
			{
				M_Event[] events = dialog.outcomes[i][j].events;
				var (preparedEvents, eventsValid, hidden) = PrepareEvents(events, i);
				model.nextEventControllers[i][j] = preparedEvents;
		
				dialog.enableds[i] &= eventsValid;
				dialog.hiddens[i] |= hidden;
			}


					// Если событие готово и включено - выбор тоже включен.
					valid |= dialog.enableds[i];
				}
			}

		return valid;
	}


	public (C_Event[] controllers, bool enabled, bool hidden) PrepareEvents(M_Event[] events, int choice, Dictionary<string, object> variables = null)
{
    // Null events give no controllers but count as enabled and not hidden.
    if (events == null)
    {
			return (null, true, false);
    }

    variables ??= dialogScreen.variables;

    C_Event[] controllers = new C_Event[events.Length];

    bool enabled    = true;
    bool hidden = false;

					for (int i = 0; i < events.Length; i++)
					{
						controllers[i] = PrepareEvent(events[i], choice);
						// Events that delay interpolation skip it here; ApplyEvents interpolates
						// every controller after applying it.
						if (!controllers[i].delayInterpolation)
							controllers[i].Interpolate(variables);

				var (eventEnabled, showWhenDisabled) = controllers[i].GetEnabledState();
				enabled  &= eventEnabled;
				hidden |= showWhenDisabled;
		}

        return (controllers, enabled, hidden);
    }



	private C_Event PrepareEvent(M_Event e, int choice)
	{
		// Instantiates the Dialogs.Events class named by className, passing the session, the
		// choice index, the shared internalData and the event's parameters. If the name is
		// unknown, Type.GetType returns null and CreateInstance throws.
		return Activator.CreateInstance(Type.GetType("Dialogs.Events." + e.className), Global.Root.session, choice, model.internalData, e.parameters) as C_Event;
	}

	//------------------------------------------------------------------------------------------------------------

	public void ApplyEvents(C_Event[] controllers)
{
    if (controllers == null)
        return;

    for (int i = 0; i < controllers.Length; i++)
    {
        controllers[i].Apply();
        controllers[i].Interpolate(dialogScreen.variables);
    }
}


	private void Close()
	{
		// Variables and internalData are cleared before the queued dialog starts, so it begins
		// with empty state.
		Services.Navigator.Command("back", "Dialog");

		dialogScreen.Set(M_DialogScreen._dialog, default(M_Dialog));

		model.current = null;
		model.nextEventControllers = null;

		dialogScreen.variables.Clear();
		model.internalData.Clear();

		if (model.queue.Count > 0)
			StartDialog(model.queue.Dequeue());
	}

	private void InitVariables()
	{
	}

	private void OnLanguageChange(string iso)
{
    // Re-sets the current dialog so the screen rebuilds it for the new language.
    if (model.current == null)
        return;

    dialogScreen.Set(M_DialogScreen._dialog, default(M_Dialog));
    dialogScreen.Set(M_DialogScreen._dialog, model.current);
}

	public void Reset()
	{
		// The queue is emptied first so that Close starts no pending dialog.
		model.queue.Clear();
		Close();
	}
}
