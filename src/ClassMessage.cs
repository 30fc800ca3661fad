/*
 * Shows modal message dialogs with OK, Yes/No or Yes/No/Cancel buttons, one at a time, each
 * holding wrapped text in a scroll area. Every method first polls the shared dialog field every
 * 100 ms until it is null, then builds and shows its dialog, and clears the field once the dialog
 * closes or fails, so concurrent callers queue instead of overlapping. A size handler caps the
 * scroll area at 450 pixels. If showing fails, a fallback popup reports the error together with
 * the text.
 */
using System;
using System.Threading.Tasks;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PhysicalTherapyExercises
{
  public static class ClassMessage
  {
    /// <summary>
    /// Holds the dialog now on screen, or null when none is; all three methods wait on it and reset
    /// it.
    /// </summary>
    private static ContentDialog dlg;

    public static async Task Show(string title, string text)
    {
      // The delay runs before the check, so every call waits at least 100 ms even when no dialog
      // is open.
      do
        await Task.Delay(100);
      while (dlg != null);

      TextBlock tb = new()
      {
        FontWeight = FontWeights.SemiBold,
        HorizontalAlignment = HorizontalAlignment.Left,
        Padding = new Thickness(2, 2, 2, 2),
        Margin = new Thickness(2, 2, 2, 2),
        TextWrapping = TextWrapping.Wrap,
        FontSize = 14,
        Text = text
      };
      // The ScrollViewer is what Dlg_SizeChanged looks for and limits, letting long text scroll
      // inside the dialog.
      ScrollViewer sv = new() { Content = tb };
      dlg = new ContentDialog()
      {
        Title = title,
        Content = sv,
        CloseButtonText = "Close"
      };
      // So we can control the dialogs size.
      dlg.SizeChanged += Dlg_SizeChanged;

      try
      {
        await dlg.ShowAsync();
        dlg.Hide();
        // Clearing the field lets the next waiting call show its dialog.
        dlg = null;
      }
      catch (Exception e)
      {
        try
        {
          // The field is cleared here too, so a failed dialog does not block later calls; any
          // error from the fallback popup is ignored.
          dlg.Hide();
          dlg = null;
          await new Windows.UI.Popups.MessageDialog(
                  $"ERROR: ContentDialog[1]: {e.Message}\r\n\r\n" +
                  $"{text}", title).ShowAsync();
        }
        catch (Exception)
        {
        }
      }
    }


    public static async Task<bool> ShowYesNo(string title, string text)
    {



      do
        await Task.Delay(100);
      while (dlg != null);

      TextBlock tb = new()
      { FontWeight = FontWeights.SemiBold,
        HorizontalAlignment = HorizontalAlignment.Left,
        Padding = new Thickness(2, 2, 2, 2),
        Margin = new Thickness(2, 2, 2, 2),
        TextWrapping = TextWrapping.Wrap,
        FontSize = 14,
        Text = text };
      ScrollViewer sv = new() { Content = tb };
      dlg = new ContentDialog()
      {
        Title = title,
        Content = sv,
        PrimaryButtonText = "Yes",
        CloseButtonText = "No"
      };

      // So we can control the dialogs size.
      dlg.SizeChanged += Dlg_SizeChanged;

      try
      {
        ContentDialogResult result = await dlg.ShowAsync();
        dlg.Hide();
        dlg = null;
        // Only Yes (the primary button) gives true; No or closing the dialog gives false.
        return (result == ContentDialogResult.Primary);
      }
      catch (Exception e)
      {
        try
        {
          dlg.Hide();
          dlg = null;
          await new Windows.UI.Popups.MessageDialog(
                  $"ERROR: ContentDialog[2]: {e.Message}\r\n\r\n" +
                  $"{text}", title).ShowAsync();
        }
        catch (Exception)
        {
        }
      }
      // Reached only after an exception, so a failure reads the same as No.
      return false;
    }


    public static async Task<ContentDialogResult> ShowYesNoCancel(string title, string text)
    {
      do
        await Task.Delay(100);
      while (dlg != null);

      TextBlock tb = new()
      { FontWeight = FontWeights.SemiBold,
        HorizontalAlignment = HorizontalAlignment.Left,
        Padding = new Thickness(2, 2, 2, 2),
        Margin = new Thickness(2, 2, 2, 2),
        TextWrapping = TextWrapping.Wrap,
        FontSize = 14,
        Text = text };
      ScrollViewer sv = new() { Content = tb };
      dlg = new ContentDialog()
      {
        Title = title,
        Content = sv,
        PrimaryButtonText = "Yes",
        SecondaryButtonText = "No",
        CloseButtonText = "Cancel"
      };

      // So we can control the dialogs size.
      dlg.SizeChanged += Dlg_SizeChanged;

      try
      {
        ContentDialogResult result = await dlg.ShowAsync();
        dlg.Hide();
        dlg = null;
        // Primary means Yes, Secondary means No, and None means Cancel.
        return result;
      }
      catch (Exception e)
      {
        try
        {
          dlg.Hide();
          dlg = null;
          await new Windows.UI.Popups.MessageDialog(
                  $"ERROR: ContentDialog[4]: {e.Message}\r\n\r\n" +
                  $"{text}", title).ShowAsync();
        }
        catch (Exception)
        {
        }
      }
      // A failure returns None, the same value as Cancel.
      return ContentDialogResult.None;
    }

    static void Dlg_SizeChanged(object sender, SizeChangedEventArgs _)
    {
      // Max height will be 450 pixels
      try
      {
        if (sender is ContentDialog)
        {
          ContentDialog cd = sender as ContentDialog;
          if (cd.Content is ScrollViewer)
          {
            ScrollViewer sv = cd.Content as ScrollViewer;
            // A 600-pixel viewer is fixed at 450 and scrolls, while a 300-pixel one is left alone;
            // after the resize the height is 450, not above it, so a repeat event changes nothing.
            if (sv.ActualHeight > 450)
            {
              sv.Height = 450; 
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

  } /* End class ClassMessage */
} /* End namespace PhysicalTherapyExercises */
