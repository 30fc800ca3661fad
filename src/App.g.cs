// What the XAML compiler would generate from App.xaml (no XAML compiler runs here): the application's
// InitializeComponent and the program's entry point.
using System;
using Windows.UI.Xaml;

namespace PhysicalTherapyExercises
{
	public sealed partial class App : Application
	{
		// App.xaml holds no resources: there is nothing to load
		public void InitializeComponent()
		{
		}
	}

	public static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.Start(p => new App());
		}
	}
}
