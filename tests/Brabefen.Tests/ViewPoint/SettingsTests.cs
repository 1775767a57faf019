/*
 * Runs the program's static settings code three times, each time in a new application domain, with
 * XDG_CONFIG_HOME pointing at a temporary folder. The first run reads the defaults, the second
 * changes one setting of each kind and saves, and the third reads them back. Each run reports six
 * values as one space-joined string through the domain's data slots.
 */
using System;
using System.IO;
using Brabefen.ViewPoint;
using Brabefen.ViewPoint.Actions;
using Xunit;

namespace Brabefen.Tests.ViewPoint
{
  /// <summary>
  /// The program's settings, each run of it a new application domain (the settings are static). The settings
  /// folder, ApplicationData.Path, is the application data folder that Mono takes from XDG_CONFIG_HOME: a
  /// temporary folder while the test runs.
  /// </summary>
  public class SettingsTests
  {
    /// <summary>
    /// DialogSettings is found by its full name in the assembly that holds OperationDefaults, and
    /// it is used only through reflection.
    /// </summary>
    private static readonly Type s_dialogSettings = typeof(OperationDefaults).Assembly.GetType("Brabefen.ViewPoint.Actions.DialogSettings");

    [Fact]
    public void Settings_saved_when_the_program_closes_are_read_back_by_its_next_run()
    {
      string home = Path.Combine(Path.GetTempPath(), "brabefen-settings-" + Guid.NewGuid().ToString("N"));
      string logs = Path.Combine(home, "mylogs");
      Directory.CreateDirectory(logs);
      string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
      try
      {
        string folder = Path.Combine(home, "Brabefen") + Path.DirectorySeparatorChar;
        // The order is width, second explorer shown, extensions check, log folder, whether
        // operation defaults exist, then IncludeItems. A fresh folder gives 800 False True, the
        // default logs folder, False True.
        Assert.Equal("800 False True " + folder + "logs False True", Run(ReadSettings, logs));
        Run(ChangeAndSaveSettings, logs);
        Assert.True(File.Exists(folder + "DialogSettings.xml"));
        Assert.True(File.Exists(folder + "GlobalSettings.xml"));
        // After saving, the run reads 1024 True False and the chosen folder. True shows that
        // defaults exist, and the saved IncludeItems false is applied through ImportSettings.
        Assert.Equal("1024 True False " + logs + " True False", Run(ReadSettings, logs));
      }
      finally
      {
        // Restores the earlier value, or removes the variable when it was unset, and deletes the
        // folder recursively.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
        Directory.Delete(home, true);
      }
    }

    /// <summary>
    /// Runs the static method in a new domain with the current setup. It hands the log folder in
    /// and reads "result" back, and unloading in finally discards all static settings state.
    /// </summary>
    private static string Run(CrossAppDomainDelegate run, string logs)
    {
      AppDomain domain = AppDomain.CreateDomain("settings", null, AppDomain.CurrentDomain.SetupInformation);
      try
      {
        domain.SetData("logs", logs);
        domain.DoCallBack(run);
        return (string)domain.GetData("result");
      }
      finally
      {
        AppDomain.Unload(domain);
      }
    }

    private static void ReadSettings()
    {
      object dialog = s_dialogSettings.GetProperty("Instance").GetValue(null);
      SPCopyListOperation operation = new SPCopyListOperation();
      bool hasDefaults = OperationDefaults.HasDefaults(operation);
      // Defaults are imported only when they exist, so on a fresh folder IncludeItems keeps the
      // operation's initial value.
      if (hasDefaults) operation.ImportSettings(OperationDefaults.GetDefaults(operation));
      AppDomain.CurrentDomain.SetData("result", string.Join(" ", s_dialogSettings.GetProperty("MainDialogWidth").GetValue(dialog),
        s_dialogSettings.GetProperty("SecondExplorerShow").GetValue(dialog), ViewPointGlobalSettings.bExtensionsServiceCheck,
        ViewPointGlobalSettings.LogFileDirectory, hasDefaults, operation.CopyListSettings.IncludeItems));
    }

    /// <summary>Changes a setting of each kind, then saves as the main window does when it closes.</summary>
    private static void ChangeAndSaveSettings()
    {
      object dialog = s_dialogSettings.GetProperty("Instance").GetValue(null);
      s_dialogSettings.GetProperty("MainDialogWidth").SetValue(dialog, 1024);
      s_dialogSettings.GetProperty("SecondExplorerShow").SetValue(dialog, true);
      ViewPointGlobalSettings.bExtensionsServiceCheck = false;
      ViewPointGlobalSettings.LogFileDirectory = (string)AppDomain.CurrentDomain.GetData("logs");
      SPCopyListOperation operation = new SPCopyListOperation();
      operation.CopyListSettings.IncludeItems = false;
      OperationDefaults.SetDefaults(operation);

      // Saves the dialog settings, the operation defaults, the global settings and the user
      // mappings.
      s_dialogSettings.GetMethod("Save").Invoke(dialog, null);
      OperationDefaults.SaveDefaults();
      ViewPointGlobalSettings.SaveGlobalSettings();
      SPUserMappings.SaveGlobalSettings();
    }
  }
}
