/*
 * Keeps the display on through one shared DisplayRequest that is created on first use. Each
 * KeepActive call adds one active request and counts it, and Release undoes every counted request,
 * so nested calls need only one Release.
 */
using System;
using Windows.System.Display;

namespace PhysicalTherapyExercises
{
	public static class ClassDisplay
	{
		static int drCount = 0;
		static DisplayRequest g_DisplayRequest = null;

		public static void KeepActive()
		{
			try
			{
				if (g_DisplayRequest == null)
				{
					g_DisplayRequest = new DisplayRequest();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error Creating Display Request: " + ex.Message);
			}
			if (g_DisplayRequest != null)
			{
				try
				{
					g_DisplayRequest.RequestActive();
					// Counted only after RequestActive succeeds, so Release never issues more
					// releases than activations.
					drCount++;
				}
				catch (Exception ex)
				{
					throw new Exception("DisplayRequest.Activate error: " + ex.Message);
				}
			}
		}

		public static void Release()
		{
			if (g_DisplayRequest != null)
			{
				try
				{
					while (drCount > 0)
					{
						g_DisplayRequest.RequestRelease();
						drCount--;
					}
				}
				catch (Exception ex)
				{
					throw new Exception("DisplayRequest.Release error: " + ex.Message);
				}
			}
		}
	}
}
