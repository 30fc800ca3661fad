/*
 * Shows the exercise sequencer list as a grid of rows, each a check box tagged with the exercise
 * name beside a text block tagged with its storage file. It keeps that grid, the
 * exerciseSequencerList entries and the currently open exercise in step. Loading a list file
 * rebuilds the grid from the list's dictionary and then opens the first unchecked exercise.
 * Checking or unchecking a row records the completed state and again opens the next unchecked
 * exercise, tapping a row's text opens that exercise directly, and dragging rows renumbers the
 * entries in display order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace PhysicalTherapyExercises
	{
	public sealed partial class MainPage : Windows.UI.Xaml.Controls.Page
		{
		/// <summary>
		/// Builds one grid row for an entry. The check box Tag holds the exercise name, which the
		/// check, drag and scroll code use as the key into exerciseSequencerList.Dictionary. The
		/// text block Tag holds the StorageFile that the tap and open-next code cast back and open.
		/// The other methods rely on the child order, check box first and text block second.
		/// </summary>
		private void ExerciseSequencerListGridViewAdd(ClassExerciseSequencerData data)
			{
			CheckBox cb = new CheckBox ()
				{
				RequestedTheme = ElementTheme.Dark,
				IsChecked = data.ExerciseCompleted,
				Tag = data.ExerciseName,
				MinWidth = 20.0,
				};
			cb.Unchecked += Exercise_SequencerListCheckBoxChanged;
			cb.Checked += Exercise_SequencerListCheckBoxChanged;
			double w = exerciseSequencerListGridView.Width;
			TextBlock tb = new TextBlock()
				{
				VerticalAlignment = VerticalAlignment.Center,
				RequestedTheme = ElementTheme.Dark,
				TextWrapping = TextWrapping.Wrap,
				Text = data.ExerciseName,
				Tag = data.ExerciseFile, 
				Width = w,
				};

			tb.Tapped += Exercise_SequencerListTextBlockTapped;
			StackPanel sp = new StackPanel ()
				{
				Orientation = Orientation.Horizontal,
				Margin = new Thickness (4.0, 0.0, 4.0, 2.0),
				};
			sp.Children.Add(cb);
			sp.Children.Add(tb);
			GridViewItem item = new GridViewItem ()
				{
				Content = sp,
				AllowDrop  = true,
				CanDrag = true, 
				HorizontalAlignment = HorizontalAlignment.Left,
				};
			exerciseSequencerListGridView.Items.Add(item);
			exerciseSequencerListGridView.DragItemsCompleted += ExerciseSequencerListGridView_DragItemsCompleted;
			}
		//		----------------------------------------------

		private void ExerciseSequencerListGridView_DragItemsCompleted (ListViewBase sender, DragItemsCompletedEventArgs args)
			{
			// Walks the rows in their displayed order after a drag and numbers the matching
			// entries from 1, removing each and adding it again under the same name with its new
			// index. For example, dragging C above A and B gives C index 1, A 2, B 3.
			int index = 0;
			foreach (GridViewItem gvi in exerciseSequencerListGridView.Items.Cast <GridViewItem>())
				{
				StackPanel sp = gvi.Content as StackPanel; 
				CheckBox cb = sp.Children [0] as CheckBox; 
				string name = (string) cb.Tag; 
				if (exerciseSequencerList.Dictionary.TryGetValue(name, out var data)) { data.Index = ++index; exerciseSequencerList.Remove(name); exerciseSequencerList.Add(name, data); }
				}
			exerciseSequencerList.Modified = true;
			}
		//		----------------------------------------------

		private async Task OpenExerciseSequencerList()
			{
			// The sequencer button is greyed and disabled while loading and is re-enabled at the
			// end whether or not anything loaded.
			exerciseWindowStatus.Text = $"Loading the sequencer list . . . ";
			appExerciseSequencer.Background = brushLightGray;
			appExerciseSequencer.IsEnabled = false;

			// The short delay yields to the UI thread so the status text and greyed button are
			// drawn before the file is opened.
			await Task.Delay (20); 

			try
				{
				string path = await exerciseSequencerList.FileOpen(); 
				// A blank path means nothing was opened, so the stored setting, grid and current
				// exercise are left as they were.
				if (!string.IsNullOrWhiteSpace(path))
					{
					Settings.Values["exerciseSequencerFile"] = path;			// Save the path 
					await UpdateSequencerGridView();
					if (string.IsNullOrWhiteSpace(path))
						{
						exerciseSequencerFile.Text = "";			
						}
					else 
						{
						exerciseSequencerFile.Text = path;
						try
							{
							// Opens the first unchecked exercise of the new list, or closes the
							// current one when every row is checked.
							await OpenNextSequencerExercise();
							if (exercise.IsOpened)
								{
								exerciseWindowStatus.Text = "Exercise: " + exercise.Name;
								await Task.Delay (20);
								}
							// A new exercise overrides the name shown above; when nothing opened,
							// the user is prompted to pick one.
							if (exercise.IsNew) exerciseWindowStatus.Text = "Exercise is NEW"; 
							else if (!exercise.IsOpened) exerciseWindowStatus.Text = "Select an exercise . . .";
							appExerciseSequencer.IsEnabled = true;
							UpdateSequencerStatus();			// Needed even if nothing opens 
							}	
						catch (Exception e1)
							{
							await ClassMessage.Show("Could not open the next in sequence exercise", e1.Message);
							}
						}	
					}
				}
			catch (Exception e)
				{
				await ClassMessage.Show("Load the sequencer list failed", e.Message);
				}
			appExerciseSequencer.IsEnabled = true;		// Also when nothing was loaded 
			UpdateSequencerStatus();
			}
		//		------------------------------------------------------------------------------------------

		private async void UseCustomExercises_Tapped (object sender, TappedRoutedEventArgs e)
			{
			await UseInstalledExercises(); 
			}
		//		----------------------------------------------

		private async void UseInstalledExercises_Tapped (object sender, TappedRoutedEventArgs e)
			{
			await UseCustomExercises();
			}
		//		----------------------------------------------

		private async void Exercise_SequencerListCheckBoxChanged (object sender, RoutedEventArgs e)
			{
			// Handles both Checked and Unchecked. The entry named by the box's Tag takes the new
			// state, the completed count is refreshed, and the next unchecked exercise is opened,
			// which keeps the current one when it is still the first unchecked row. cb stays null
			// only if the sender cast fails, which selects the shorter error message.
			CheckBox cb = null; 
			try
				{
				cb = (CheckBox) sender;
				string name = (string) cb.Tag; 
				if (exerciseSequencerList.Dictionary.TryGetValue(name, out var data))
					{
					data.ExerciseCompleted = (bool) cb.IsChecked; 
					exerciseSequencerList.Modified = true;
					exerciseSequencerListTextBlock.Text = $"Completed: {exerciseSequencerList.GetNumberCompleted()} of {exerciseSequencerList.Dictionary.Count}";
					await OpenNextSequencerExercise();
					}
				}
			catch (Exception e1)
				{
				if (cb == null)
					{
					await ClassMessage.Show("Could not change the exercise sequencer check state", $"{e1.Message}");
					}
				else 
					{
					await ClassMessage.Show("Could not change the exercise sequencer check state", $"Exercise: {(string) cb.Tag}\r\n{e1.Message}");
					}
				}
			}
		//		----------------------------------------------

		private async void Exercise_SequencerListTextBlockTapped (object sender, TappedRoutedEventArgs e)
			{
			TextBlock tb = null;
			try 
				{
				// The current sequencer exercise is closed before the tapped one opens from the
				// StorageFile stored in the text block's Tag.
				await ExerciseSequencerClose();
				tb = (TextBlock) sender;
				StorageFile fi = (StorageFile) tb.Tag;
				await OpenExercise(fi, true, true); 
				}
			catch (Exception e1)
				{
				if (tb == null)
					{
					await ClassMessage.Show("Could not open the exercise", $"{e1.Message}");
					}
				else 
					{
					await ClassMessage.Show("Could not open the exercise", $"Exercise: {(string) tb.Text}\r\n{e1.Message}");
					}
				}
			}
		//		----------------------------------------------

		private async Task ExerciseSequencerScrollItemIntoView ()
			{
			// Selects the row of the open exercise, matched by check box Tag against
			// exercise.Name, or, when none is open, the first unchecked row. An empty grid returns
			// at once, and any failure is rethrown with the method name prefixed.
			try 
			   {
				int count = exerciseSequencerListGridView.Items.Count;
				if (count == 0)
					 {
					 return;
					 }
				GridViewItem last = (GridViewItem) exerciseSequencerListGridView.Items[count - 1];
				GridViewItem first = (GridViewItem) exerciseSequencerListGridView.Items[0];
				if (exercise.IsOpened)
					{
					foreach (GridViewItem item in exerciseSequencerListGridView.Items.Cast <GridViewItem>())
						{
						if (item.Content is StackPanel)
							{
							StackPanel sp = item.Content as StackPanel;
							foreach (var element in sp.Children)
								{
								if (element is CheckBox)
									{
									if ((string) (element as CheckBox).Tag == exercise.Name)
										{
										// Scrolling to the last row and then back to the row
										// before the match brings the match into view; for A and B
										// checked and C unchecked, it scrolls to the last row,
										// then to B, and selects C.
										exerciseSequencerListGridView.ScrollIntoView(last);
										exerciseSequencerListGridView.ScrollIntoView(first);
										// The pause lets the scrolling settle before the row is
										// selected.
										await Task.Delay (100);
										item.IsSelected = true; 
										return; 
										}
									}
								}
							// first trails the loop, so on a match it holds the previous row, or
							// row 0 when the first row matches.
							first = item; 
							}
						}
		       	return; 
	       	      }
	       	else
	       	   {
	       	   StackPanel sp; 
		       foreach (GridViewItem item in exerciseSequencerListGridView.Items.Cast <GridViewItem>())
		       	{
		       	if (item.Content is StackPanel)
		       		{
		       		sp = item.Content as StackPanel;
		       		foreach (var element in sp.Children)
		       			{
		       			if (element is CheckBox)
		       				{
		       				if ((bool) (element as CheckBox).IsChecked == false)
		       					{
			       				exerciseSequencerListGridView.ScrollIntoView(last);
			       				exerciseSequencerListGridView.ScrollIntoView(first);
			       				await Task.Delay (100);
								item.IsSelected = true; 
								return; 
		       					}
		       				}
		       			}
		       		first = item; 
		       		}
		       	}
		      	}
		     return; 
		     }
		     catch (Exception e)
		     	{
		     	throw new Exception($"ExerciseSequencerScrollItemIntoView:\r\n{e.Message}");
		     	}
			}
		//		------------------------------------------------------------------------------------------

		private async Task UpdateSequencerGridView()
			{
			// Rebuilds the grid, one row per dictionary entry in the order its keys enumerate. A
			// row that fails to build is reported with its file path, or a note that the file is
			// null, and the loop goes on; the completed count is refreshed afterwards.
			try 
				{
				exerciseSequencerListGridView.Items.Clear();
				foreach (string key in exerciseSequencerList.Dictionary.Keys)
					{
					ClassExerciseSequencerData data = exerciseSequencerList.Dictionary[key];
					try
						{
						ExerciseSequencerListGridViewAdd(data);
						}
					catch (Exception e)
						{
						string nameOfFile;
						if (data.ExerciseFile == null) nameOfFile = "ExerciseFile = null";
						else nameOfFile = data.ExerciseFile.Path;
						await ClassMessage.Show("Add sequencer exercise failed", $"Exercise_SequencerAdd at ExerciseSequencerListGridViewAdd:\r\n{e.Message}\r\n{nameOfFile}");
						}
					}
				exerciseSequencerListTextBlock.Text = $"Completed: {exerciseSequencerList.GetNumberCompleted()} of {exerciseSequencerList.Dictionary.Count}";
				}
			catch (Exception e)
				{
				throw new Exception($"UpdateSequencerGridView:\r\n{e.Message}"); 
				}
			}
		//		------------------------------------------------------------------------------------------

		private async Task OpenNextSequencerExercise()
			{
			// Opens the file of the first row whose check box is unchecked, skipping rows not
			// shaped as check box plus text block. If that row is already the open exercise it is
			// left open. For A checked and B and C unchecked with B open, it returns at B without
			// reopening.
			try
				{
				foreach (GridViewItem gvi in exerciseSequencerListGridView.Items.Cast <GridViewItem>())
					{
					if (gvi.Content is StackPanel)
						{
						StackPanel sp = gvi.Content as StackPanel;
						if (sp.Children.Count == 2)
							{
							if (sp.Children[0] is CheckBox) 
								{
								CheckBox cb = sp.Children[0] as CheckBox;
								if (cb.IsChecked == false)
									{
									if (exercise.IsOpened)
								   	   {
									   string name = (string) cb.Tag;
									   if (exercise.Name == name)
										   {
										   exercise.IsModified = false; 
									   	   return;		// Do not reopen keeping exerciseSpline
									   	   }
									   }
									if (sp.Children[1] is TextBlock)
										{
										exerciseWindowStatus.Text = $"Opening the next sequence exercise";
										await Task.Delay (20);
										TextBlock tb = sp.Children[1] as TextBlock;
										StorageFile fi = (StorageFile) tb.Tag;
										exercise.IsModified = false; 
															// Do not update the sequencer ListViewItem for recursion
										await OpenExercise(fi, false, true);
										// IsModified is cleared both before and after the open so
										// the newly opened exercise starts unmodified.
										exercise.IsModified = false; 
										return;  			// Avoid going to the end 
													// OpenExercise will go through the recursion
										}
									}
								}
							}
						}
					}
				}
			catch (Exception e)
				{
				throw new Exception($"OpenNextSequencerExercise:\r\n{e.Message}");
				}
			// Reached only when no unchecked row was found, so the current exercise is closed.
			exerciseWindowStatus.Text = "Select an exercise . . .";
			exercise.IsModified = false; 
			exercise.IsOpened = false; 
			await ExerciseClose();
			}
		//		----------------------------------------------------------------------------------------------------------------------
		}	// End of class 
	}		// End of namespace 
