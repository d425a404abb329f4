/*
 * Builds the dialog model from the Dialogs array in Loader.data. CreateDialog turns each template
 * into a tree of M_Dialog nodes, which is stored under a shortened title. Each choice leads either
 * to a weighted array of outcome dialogs with running weight totals, or to a link.
 * BackfillDialogLinkChain resolves a link a frame later by walking choice and outcome indexes from
 * the tree's root.
 */
using System.Collections.Generic;
using MEC;
using Newtonsoft.Json.Linq;
using Dialogs.Events;
using UnityEngine;

namespace DataLoaders
{
	public static class Dialogs
	{
		public static void Load()
		{
			M_Dialogs data = Global.Root.data.dialogs = new M_Dialogs();

			JArray templates = (JArray) Loader.data["Dialogs"];
			data.dialogDictionary = new Dictionary<string, M_Dialog>(templates.Count);
			for (int i = 0; i < templates.Count; i++)
			{
				M_Dialog dialog = CreateDialog(null, (JObject) templates[i]);
				// The key drops the "Dialog." and ".Title" parts, so "Dialog.Intro.Title" is
				// stored as "Intro". Two templates that map to the same key make Dictionary.Add
				// throw.
				data.dialogDictionary.Add(dialog.title.Replace("Dialog.", "").Replace(".Title", ""), dialog);
			}
		}

        // Links are resolved in a coroutine one frame later, once the whole dialog tree exists.
        // A "#" link then refers to the finished root dialog instead of the one still being built here.
        private static M_Dialog CreateDialog(M_Dialog rootDialog, JObject data, string title = null)
		{
			M_Dialog dialog = new M_Dialog();
            rootDialog = rootDialog ?? dialog;

			if (data.ContainsKey("title"))
			{
				dialog.title = data.Value<string>("title");
			}
			else // choices
			{
				dialog.title = title;
			}

			// body replaced now main, we need to check for it first
			if (data.ContainsKey("body"))
			{
				data = (JObject) data["body"];
			}

			if (data.ContainsKey("text"))
			{
				dialog.text = data.Value<string>("text");
			}

			if (data.ContainsKey("weight"))
			{
				dialog.weight = data.Value<float>("weight");
			}
			else
			{
				dialog.weight = 100; // Default to 100, we normalize all results anyway
			}

			if (data.ContainsKey("choices"))
			{
				// The four arrays are indexed by choice. A choice with none of the link, outcomes,
				// dialog or events keys keeps a null outcome entry and a weight total of 0.
				JArray choices = (JArray) data["choices"];
				dialog.choices = new string[choices.Count];
				dialog.weightSums = new float[choices.Count];
				dialog.cSums = new float[choices.Count][];
				dialog.outcomes = new M_Dialog[choices.Count][];

				for (int j = 0; j < choices.Count; j++)
				{
					JObject choice = (JObject) choices[j];
					dialog.choices[j] = choice.Value<string>("button");
					//  Case that chosen outcome links back to same/another dialog. Create the whole chain.
					if (choice.ContainsKey("link"))
					{
						var link = choice.Value<string>("link");
                        // Link choices leave their outcome entries empty here; the coroutine later
                        // fills outcomes, cSums and weightSums at index j.
                        Timing.RunCoroutine(BackfillDialogLinkChain(link, dialog, new [] { rootDialog } , j));
					}
					// Handle outcomes - can be 1 or more of any common event types
					else if (choice.ContainsKey("outcomes"))
					{
						JArray outcomes = (JArray) choice["outcomes"];
						dialog.outcomes[j] = new M_Dialog[outcomes.Count];
						dialog.cSums[j] = new float[outcomes.Count];

						for (int k = 0; k < outcomes.Count; k++)
						{
							// cSums holds running totals, so outcome weights 30 and 70 give cSums
							// [30, 100] and a weight total of 100 for this choice.
							dialog.outcomes[j][k] = CreateDialog(rootDialog, (JObject) outcomes[k], dialog.title);
							dialog.weightSums[j] += dialog.outcomes[j][k].weight;
							dialog.cSums[j][k] = dialog.weightSums[j];
						}
					}
					else if (choice.ContainsKey("dialog"))
					{
						dialog.outcomes[j] = new M_Dialog[1];
						dialog.cSums[j] = new float[1];
						dialog.outcomes[j][0] = CreateDialog(rootDialog, (JObject) choice["dialog"], dialog.title);
						dialog.cSums[j][0] = (dialog.weightSums[j] = dialog.outcomes[j][0].weight);
					}
					else if (choice.ContainsKey("events"))
					{
						dialog.outcomes[j] = new M_Dialog[1];
						dialog.cSums[j] = new float[1];
						// The choice object itself is parsed as the outcome, so its own weight and
						// events keys become the outcome's.
						dialog.outcomes[j][0] = CreateDialog(rootDialog, choice, dialog.title);
						dialog.cSums[j][0] = (dialog.weightSums[j] = dialog.outcomes[j][0].weight);
					}
				}
			}

			if (data.ContainsKey("events"))
			{
				JArray evts = (JArray) data["events"];
				dialog.events = new M_Event[evts.Count];
				for (int j = 0; j < evts.Count; j++)
				{
					dialog.events[j] = CreateEvent((JObject) evts[j]);
				}
			}

			return dialog;
		}

		/// <summary>
		/// parameters is assigned only for a non-empty object, so an empty or absent parameters
		/// entry leaves the field unset.
		/// </summary>
		public static M_Event CreateEvent(JObject data)
		{
			M_Event evt = new M_Event();

			evt.className = data.Value<string>("className");

			if (data.ContainsKey("parameters"))
			{
				JObject parameters = (JObject) data["parameters"];
				if (parameters.Count > 0)
				{
					evt.parameters = parameters;
				}
			}

			return evt;
		}

        internal static IEnumerator<float> BackfillDialogLinkChain(
			string link, M_Dialog dialog, M_Dialog[] rootDialog, int choiceIndex)
		{
			yield return float.NegativeInfinity;
			if (link != "#")
			{
				// Each dot-separated segment is a 1-based choice number, optionally followed by
				// "-" and a 1-based outcome number. For example, "2-1.3" takes choice 2 of the
				// root, then choice 3 of that choice's first outcome. A non-numeric segment makes
				// int.Parse throw.
				string[] branches = link.Split('.');
				int branchIndex = 0;
				for (int b = 0; b < branches.Length; b++)
				{
					string[] ints = branches[b].Split('-');
					int choiceIdx = int.Parse(ints[0]) - 1;
					// When the linked choice had no button text, the label of the last choice on
					// the path is copied to it.
					if (dialog.choices[choiceIndex] == null && b == branches.Length - 1)
					{
						dialog.choices[choiceIndex] = rootDialog[branchIndex].choices[choiceIdx];
					}

					rootDialog = rootDialog[branchIndex].outcomes[choiceIdx];
					branchIndex = ints.Length == 2 ? int.Parse(ints[1]) - 1 : 0;
					// If the link specified which outcome, overwrite rootDialog
					if (b == branches.Length - 1 && ints.Length == 2)
					{
						// An outcome number on the last segment narrows the result to that single
						// outcome.
						rootDialog = new[] {rootDialog[branchIndex]};
					}
				}
			}

			// BEWARE : this may override templates...
			dialog.outcomes[choiceIndex] = rootDialog;
			dialog.cSums[choiceIndex] = new float[rootDialog.Length];
			for (int k = 0; k < rootDialog.Length; k++)
			{
				dialog.weightSums[choiceIndex] += rootDialog[k].weight;
				dialog.cSums[choiceIndex][k] = dialog.weightSums[choiceIndex];
			}
		}
	}
}
