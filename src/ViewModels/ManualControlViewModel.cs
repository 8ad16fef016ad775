/*
 * Holds the state behind a manual control screen: a list of multi-block scripts that demo mode
 * cycles through, a fixed palette of single blocks, and a list of single-block commands that each
 * run one block on demand. The constructor's order matters: LoadProperties fills the lists from
 * Application.Current.Properties, LoadLists builds the palette, and SetupDefaultScripts then fills
 * in defaults only for lists that are still null or empty. Multi-block scripts run through
 * ExecuteScript, while single commands call App.ViewModelLocator.ShotTimer.ExecuteTimerScript
 * directly. SaveLists stores single commands only as icon names and stores Scripts as
 * type-annotated JSON, and LoadProperties maps those names back to blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalroMex.Models;
using CalroMex.Scripting;
using Xamarin.Forms;

namespace CalroMex.ViewModels
{
	public class ManualControlViewModel : ViewModelBase
	{
		private CancellationTokenSource _ScriptCancellation;

		public ManualControlViewModel()
		{
			_ScriptCancellation = new CancellationTokenSource();
			// Starts empty so that, when no "Scripts" property is saved, the count check in
			// SetupDefaultScripts sees zero and adds the four default scripts.
			Scripts = new ObservableCollection<ScriptViewModel>();
			RunSingleScriptCommand = new Command<SingleScriptBlock>(RunSingleScript);
			RemoveControlScript = new Command<ScriptViewModel>(RemoveControlScriptFromList);
			RunDemoModeScriptsCommand = new Command(RunDemoModeScripts);
			// Clears Running and sends a lights-off script at construction; the method is async
			// void, so the constructor does not wait for the timer to finish it.
			StopDemoModeScripts();
			// Must run before SetupDefaultScripts, so that any saved lists are already present and
			// are not overwritten by defaults.
			LoadProperties();
			LoadLists();
			SetupDefaultScripts();
		}

		/// <summary>
		/// Each list is filled only when it is null or empty, so lists restored by LoadProperties
		/// are kept. RestoreDefaults sets both lists to null first to force this path.
		/// </summary>
		private void SetupDefaultScripts()
		{
			if (Scripts == null || Scripts.Count < 1)
			{
				ScriptViewModel vm1 = new ScriptViewModel(new Script
				{
					Blocks =
					{
						new ShowRight(),
						new ShowColor { Color = LEDColor.Green },
						new MessageBlock()
					}
				});
				ScriptViewModel vm2 = new ScriptViewModel(new Script
				{
					Blocks =
					{
						new ShowCenter(),
						new ShowColor { Color = LEDColor.Red },
						new MessageBlock()
					}
				});
				ScriptViewModel vm3 = new ScriptViewModel(new Script
				{
					Blocks =
					{
						new ShowLeft(),
						new ShowColor { Color = LEDColor.Blue },
						new MessageBlock()
					}
				});
				ScriptViewModel vm4 = new ScriptViewModel(new Script
				{
					Blocks =
					{
						new ShowCenter(),
						new ShowColor { Color = LEDColor.Red },
						new MessageBlock()
					}
				});
				// Scripts can be null here because RestoreDefaults assigns null before it calls
				// this method.
				if (Scripts == null)
					Scripts = new ObservableCollection<ScriptViewModel>();
				Scripts.Add(vm1);
				Scripts.Add(vm2);
				Scripts.Add(vm3);
				Scripts.Add(vm4);
			}
			if (SingleScriptCommands == null || SingleScriptCommands.Count < 1)
			{
				// Replaces any empty collection with a new instance, which raises a change
				// notification for SingleScriptCommands.
				SingleScriptCommands = new ObservableCollection<SingleScriptBlock>();
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowLeft() });
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowCenter() });
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowRight() });
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Blue } });
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Red } });
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Green } });
				SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Black } });
			}
		}

		private ObservableCollection<ScriptViewModel> scripts;
		/// <summary>
		/// The static Equals compares collection instances, so assigning the same collection raises
		/// no notification. Adding or removing items is reported by the collection itself, not by
		/// this setter.
		/// </summary>
		public ObservableCollection<ScriptViewModel> Scripts
		{
			get { return scripts; }
			private set
			{
				if (Equals(Scripts, value)) return;
				scripts = value;
				OnPropertyChanged();
			}
		}

		private ObservableCollection<ScriptBlock> allSingleScriptsList;
		public ObservableCollection<ScriptBlock> AllSingleScriptsList
		{
			get { return allSingleScriptsList; }
			private set
			{
				if (Equals(AllSingleScriptsList, value)) return;
				allSingleScriptsList = value;
				OnPropertyChanged();
			}
		}

		private ObservableCollection<SingleScriptBlock> singleScriptCommands;
		public ObservableCollection<SingleScriptBlock> SingleScriptCommands
		{
			get { return singleScriptCommands; }
			private set
			{
				if (Equals(SingleScriptCommands, value)) return;
				singleScriptCommands = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ExecuteScript copies this value into a script's InitialDelayScriptParameter just before
		/// the script runs.
		/// </summary>
		public double InitialDelaySeconds
		{
			get { return _InitialDelaySeconds; }
			set
			{
				if (value == _InitialDelaySeconds) return;
				_InitialDelaySeconds = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Read from the advanced settings on every get; this class raises no change notification
		/// when that setting changes.
		/// </summary>
		public bool Demo => App.ViewModelLocator.AdvancedSettings.DemoMode;
		/// <summary>
		/// Seconds of pause after each script in the demo loop; the backing field starts at 0,
		/// which gives no pause.
		/// </summary>
		public double DemoModeDelay
		{
			get { return _DemoModeDelay; }
			set
			{
				if (value == _DemoModeDelay) return;
				_DemoModeDelay = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Cycles through Scripts in order until Running is cleared, Scripts becomes empty, or a
		/// newer call starts. With three scripts, count runs 0, 1, 2; it then reaches 3, which is
		/// greater than max 2, so it wraps to 0.
		/// </summary>
		public async void RunDemoModeScripts()
		{
			if (Scripts.Count > 0)
			{
				int count = 0;
				int max = Scripts.Count - 1;
				// Each call claims a new run number. An older loop sees that _DemoRun has moved
				// past its captured value and exits, so repeated taps leave only the newest loop
				// running.
				int run = ++_DemoRun;
				Running = true;
				while (Running && run == _DemoRun && Scripts.Count > 0)
				{
					// Recomputed on every pass so the loop follows edits to Scripts. If the list
					// shrinks to two items while count is 2, count wraps to 0 instead of indexing
					// past the end.
					max = Scripts.Count - 1;
					if (count > max)
					{
						count = 0;
					}
					var scriptFromList = Scripts[count];
					await ExecuteScript(scriptFromList.Script);
					// The loop checks its exit conditions only after this delay, so a stop request
					// takes effect once the current script and its pause have finished.
					await Task.Delay(TimeSpan.FromSeconds(DemoModeDelay));
					count++;
				}
			}
		}

		/// <summary>
		/// Clearing Running ends the demo loop at its next check. The follow-up script turns the
		/// light black and shows the center.
		/// </summary>
		public async void StopDemoModeScripts()
		{
			Running = false;
			Script script = new Script();
			script.Blocks.Add(new ShowColor { Color = LEDColor.Black });
			script.Blocks.Add(new ShowCenter());
			script.Blocks.Add(new MessageBlock());
			await ExecuteScript(script);
		}

		/// <summary>
		/// Preloads the sounds of any PlayLocalSound blocks, writes InitialDelaySeconds into the
		/// script, awaits the timer, and then records a ScriptActionTimerItem in ShotTimer.Items.
		/// Any exception is logged and swallowed, so callers never see it, and on failure no item
		/// is added.
		/// </summary>
		public async Task ExecuteScript(Script script)
		{
			try
			{
				App.AudioPlayer.LoadSounds(script.Blocks.OfType<PlayLocalSound>().Select(b => b.Sound).ToList());
				if (script.Parameters.Any(p => p is InitialDelayScriptParameter))
				{
					// Only the first InitialDelayScriptParameter is set. The script object itself
					// is changed, so the new value stays on the script after the run.
					script.Parameters.First(p => p is InitialDelayScriptParameter).Value = InitialDelaySeconds;
				}
				await App.ViewModelLocator.ShotTimer.ExecuteTimerScript(script);
				App.ViewModelLocator.ShotTimer.Items.Add(new ScriptActionTimerItem(script));
			}
			catch (Exception ex)
			{
				App.Logger.Debug("Error running the script: " + ex.ToString(), null);
			}
		}

		/// <summary>
		/// Rebuilds the palette from scratch on each call. The 23 entries are six show/timer
		/// blocks, seven 255-pitch beeps from 0.1 to 2 seconds, and ten colors; this list is never
		/// saved.
		/// </summary>
		private void LoadLists()
		{
			AllSingleScriptsList = new ObservableCollection<ScriptBlock>();
			AllSingleScriptsList.Add(new ShowLeft());
			AllSingleScriptsList.Add(new ShowCenter());
			AllSingleScriptsList.Add(new ShowRight());
			AllSingleScriptsList.Add(new ShowRandom());
			AllSingleScriptsList.Add(new StartTimer());
			AllSingleScriptsList.Add(new StopTimer());
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 0.1 });
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 0.2 });
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 0.3 });
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 0.4 });
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 0.5 });
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 1 });
			AllSingleScriptsList.Add(new BeepForDuration { Pitch = 255, TimeInSeconds = 2 });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Black });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Blue });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Green });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Red });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.White });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Pink });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Purple });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Yellow });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Aqua });
			AllSingleScriptsList.Add(new ShowColor { Color = LEDColor.Random });
		}

		/// <summary>
		/// Wraps the block in a two-block script and sends it straight to the timer. Unlike
		/// ExecuteScript, it does no sound preloading, no initial-delay update, no Items logging
		/// and no exception handling.
		/// </summary>
		public async void RunSingleScript(SingleScriptBlock scriptBlock)
		{
			Script script = new Script();
			script.Blocks.Add(scriptBlock.Script);
			script.Blocks.Add(new MessageBlock());
			await App.ViewModelLocator.ShotTimer.ExecuteTimerScript(script);
		}

		public void AddToScripts(Script script)
		{
			Scripts.Add(new ScriptViewModel(script));
		}

		/// <summary>
		/// Stops any demo loop at its next check; an empty Scripts list also ends that loop by
		/// itself.
		/// </summary>
		public void ClearScriptCombos()
		{
			Running = false;
			Scripts.Clear();
		}

		/// <summary>
		/// Wraps each given block in a new SingleScriptBlock, reusing the same block instance
		/// rather than a copy. The type check is an exact match, so subclasses of ShowColor skip
		/// the black handling.
		/// </summary>
		public void AddSingleScript(ObservableCollection<ScriptBlock> scripts)
		{
			foreach (var script in scripts)
			{
				SingleScriptBlock singleScript = new SingleScriptBlock();
				singleScript.Script = script;
				if(singleScript.Script.GetType() == typeof(ShowColor))
				{
					ShowColor color = (ShowColor)singleScript.Script;
					if(color.Color == LEDColor.Black)
					{
						// For a ShowColor whose color equals LEDColor.Black, the R, G and B
						// components of that color are set to 0.
						color.Color.R = 0;
						color.Color.G = 0;
						color.Color.B = 0;
					}
				}
				SingleScriptCommands.Add(singleScript);
			}
		}

		/// <summary>
		/// These three command fields are assigned once in the constructor; this one passes a
		/// SingleScriptBlock to RunSingleScript.
		/// </summary>
		public Command RunSingleScriptCommand;

		public Command RunDemoModeScriptsCommand;

		public Command RemoveControlScript;

		/// <summary>
		/// Shared stop flag: RunDemoModeScripts sets it, and StopDemoModeScripts and
		/// ClearScriptCombos clear it.
		/// </summary>
		public bool Running;

		private double _InitialDelaySeconds = 0;
		private double _DemoModeDelay;
		/// <summary>
		/// Run counter for RunDemoModeScripts; each loop keeps the value it claimed and exits once
		/// this field changes.
		/// </summary>
		private int _DemoRun;

		/// <summary>
		/// A null argument is ignored; otherwise the item is removed by the collection's equality
		/// check.
		/// </summary>
		public void RemoveControlScriptFromList(ScriptViewModel scriptVM)
		{
			if(scriptVM == null)
				return;
			Scripts.Remove(scriptVM);
		}

		/// <summary>
		/// Single commands are saved only as their Icon strings, so LoadProperties must rebuild the
		/// blocks from those names. Scripts is saved whole, with type names, so its block
		/// subclasses can be restored.
		/// </summary>
		public void SaveLists()
		{
			var scripts =

				from t in SingleScriptCommands
				   select t.Icon;
			var tempScriptList = scripts.ToList();

			Xamarin.Forms.Application.Current.Properties["SingleScriptCommands"] = JsonConvert.SerializeObject(tempScriptList, Formatting.Indented, new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.All
			});

			Xamarin.Forms.Application.Current.Properties["Scripts"] = JsonConvert.SerializeObject(Scripts, Formatting.Indented, new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.All
			});
		}

		/// <summary>
		/// Each saved key is optional. Single commands are appended to any existing collection, and
		/// Scripts is replaced outright when its key exists.
		/// </summary>
		public void LoadProperties()
		{
			var properties = Xamarin.Forms.Application.Current.Properties;

			if (properties.ContainsKey("SingleScriptCommands"))
			{
				string scripts = (string)properties["SingleScriptCommands"];
				// Writes the raw stored JSON to the debug log before parsing it.
				App.Logger.Debug(scripts, null);
				// Reads back the type-annotated list of icon-name strings written by SaveLists.
				var scriptList = JsonConvert.DeserializeObject<List<string>>(scripts, new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.Auto
				});
				// At construction this collection is still null here, because SetupDefaultScripts
				// has not run yet.
				if(SingleScriptCommands == null)
					SingleScriptCommands = new ObservableCollection<SingleScriptBlock>();
				// Names that match no branch are skipped silently, so a command whose icon is not
				// listed here disappears on reload.
				foreach (var script in scriptList)
				{
					if(script == "ShowLeftSide.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowLeft() });
                    }
					else if(script == "ShowRightSide.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowRight() });
                    }
					else if(script == "ShowCenter_alt.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowCenter() });
                    }
					else if(script == "Random.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowRandom() });
                    }
					else if(script == "StartTimer.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new StartTimer() });
                    }
					else if(script == "StopTimer.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new StopTimer() });
                    }
					else if(script == "beep_point1.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 0.1 } });
                    }
					else if(script == "beep_point2.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 0.2 } });
                    }
					else if(script == "beep_point3.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 0.3 } });
                    }
					else if(script == "beep_point4.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 0.4 } });
                    }
					else if(script == "beep_point5.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 0.5 } });
                    }
					else if(script == "beep_1sec.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 1 } });
                    }
					else if(script == "beep_2sec.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new BeepForDuration { Pitch = 255, TimeInSeconds = 2 } });
                    }
					else if(script == "LightOff.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Black } });
                    }
					else if (script == "LightBlue.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Blue } });
                    }
					else if(script == "LightGreen.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Green } });
                    }
					else if(script == "LightRed.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Red } });
                    }
					else if(script == "LightWhite.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.White } });
                    }
					else if (script == "LightPink.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Pink } });
                    }
					else if(script == "LightPurple.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Purple } });
                    }
					else if(script == "LightYellow.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Yellow } });
                    }
					else if (script == "LightAqua.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Aqua } });
                    }
					else if (script == "LightRandom.png")
                    {
						SingleScriptCommands.Add(new SingleScriptBlock { Script = new ShowColor { Color = LEDColor.Random } });
                    }
				}
			}

			if (properties.ContainsKey("Scripts"))
			{
				string scripts = (string)properties["Scripts"];
				// Replaces the empty collection made by the constructor, so SetupDefaultScripts
				// keeps the saved scripts whenever at least one was stored.
				Scripts = JsonConvert.DeserializeObject<ObservableCollection<ScriptViewModel>>(scripts, new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.Auto
				});
				
				// After loading, each ShowColor block has its Color reset from its script's Icon4
				// name. For example, "LightRed.png" gives LEDColor.Red for every color block in
				// that script; an unmatched name leaves the color as it was loaded.
				foreach(var script in Scripts)
                {
					foreach(var block in script.Script.Blocks)
                    {
						if(block.GetType() == typeof(ShowColor))
                        {
							var colorBlock = (ShowColor)block;
							if(script.Icon4 == "LightBlue.png")
                            {
								colorBlock.Color = LEDColor.Blue;
                            }
							else if(script.Icon4 == "LightGreen.png")
                            {
								colorBlock.Color = LEDColor.Green;
                            }
							else if(script.Icon4 == "LightRed.png")
                            {
								colorBlock.Color = LEDColor.Red;
                            }
							else if(script.Icon4 == "LightPurple.png")
                            {
								colorBlock.Color = LEDColor.Purple;
                            }
							else if(script.Icon4 == "LightWhite.png")
                            {
								colorBlock.Color = LEDColor.White;
                            }
							else if(script.Icon4 == "LightPink.png")
                            {
								colorBlock.Color = LEDColor.Pink;
                            }
							else if(script.Icon4 == "LightYellow.png")
                            {
								colorBlock.Color = LEDColor.Yellow;
                            }
							else if(script.Icon4 == "LightAqua.png")
                            {
								colorBlock.Color = LEDColor.Aqua;
                            }
							else if(script.Icon4 == "LightOff.png")
                            {
								colorBlock.Color = LEDColor.Black;
                            }
							else if(script.Icon4 == "LightRandom.png")
                            {
								colorBlock.Color = LEDColor.Random;
                            }
						}
					}
                }
			}
		}

		/// <summary>
		/// Sets both editable lists to null so that SetupDefaultScripts rebuilds them, raising
		/// change notifications along the way. It does not touch the saved Properties, the palette
		/// or Running.
		/// </summary>
		public void RestoreDefaults()
        {
			Scripts = null;
			SingleScriptCommands = null;
			SetupDefaultScripts();
        }
	}
}
