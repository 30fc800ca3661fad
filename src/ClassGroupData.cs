using System.Collections.Generic;

namespace PhysicalTherapyExercises
{
	public sealed class ClassGroupData
	{
		/// <summary>
		/// Okay starts false; the group counts as valid only once a caller sets it.
		/// </summary>
		public bool Okay { get; set; } // Valid data
		// InputTypes
		public bool IsDuration { get; set; }
		public bool IsRounds { get; set; }
		public bool IsSteps { get; set; }
		public bool IsHolds { get; set; }

		public string Counts { get; set; } = ""; // The numbers of the inputs
		public int Duration { get; set; } // Length of the timer
		public int Rounds { get; set; } // Number of rounds
		public int Steps { get; set; }  // Number of steps
		public int Holds { get; set; }  // Number of hold steps

		public string Title { get; set; } = ""; // Title of the group used as the title bar
		public string Name { get; set; } = ""; // Name of the group which is its file name
		/// <summary>
		/// Setters are private: callers may add or clear items but cannot replace a list, so held
		/// references stay current.
		/// </summary>
		public List<string> Instructions { get; private set; } = new List<string>(); // Instructional text
		public List<string> StartInstructions { get; private set; } = new List<string>(); // Instructional text
		public List<string> Exercises { get; private set; } = new List<string>(); // The names of the exercises
	}
}
