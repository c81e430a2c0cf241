using System.Reflection;
using System;

/// <summary>
/// Contains a program that removes old shell icon overlay registry entries,
/// or tests for the registry key that holds old overlays.
/// </summary>

namespace LizardTFx64Registry
{
	/// <summary>
	/// The main program class. This looks at a program argument and calls a
	/// function based on that argument.
	/// </summary>

	class Program
	{
		static void Main(string[] args)
		{
			string action = args.Length > 0 ? args[0] : string.Empty;
			BindingFlags bindFlags= BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
			// The first argument names the action, matched case-insensitively against static
			// non-public methods here; each must take the string[] args.
			MethodInfo actionMethod = typeof(Program).GetMethod(action, bindFlags);
			try
			{
				actionMethod.Invoke(null, new object[] { args });
			}
			catch
			{
				// Any failure, including a missing or unknown action name (Invoke on null), a
				// missing registry permission or a deletion error, ends with exit code 255.
				Environment.ExitCode = 255;
			}
		}
		
		/// <summary>
		/// Removes old, Tortoise-style overlays from the system.
		/// </summary>
		/// <param name="args"></param>
		
		static void RemoveOldOverlays(string[] args)
		{
			bool foundAny = false;
			string overlayRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers\";
			string[] overlayNames =
			{
				"_CheckedInWritableOverlay",
				"_LizardAddOverlay",
				"_LizardCheckedOutOverlay",
				"_LizardConflictOverlay",
				"_LizardDeletedOverlay",
				"_LizardDifferentOverlay",
				"_LizardLockedOverlay",
				"_LizardNotCheckedOutOverlay",
				"_LizardOutOfDateOverlay",
				"_LizardReadonlyOverlay",
				"_UnknownStatusOverLay"
			};
			
			foreach (string name in overlayNames)
			{
				string keyName = overlayRoot + name;
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
				if (key != null)
				{
					key.Close();
					Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(keyName);
					foundAny = true;
				}
			}
			
			// Exit code 0 means at least one overlay key was deleted; 1 means none were present.
			Environment.ExitCode = foundAny ? 0 : 1;
		}
		
		/// <summary>
		/// Tests for the existence of the registry key that holds old overlays.
		/// </summary>
		/// <param name="args"></param>
		
		static void TestForTortoiseOverlays(string[] args)
		{
			// OpenSubKey returns null only when the key itself is absent, so an existing key
			// without a default value still exits 0.
			Environment.ExitCode = (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TortoiseOverlays") == null) ? 1 : 0;
		}
	}
}
