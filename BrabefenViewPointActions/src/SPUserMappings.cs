namespace Brabefen.ViewPoint.Actions
{
  /// <summary>
  /// Users are mapped from source to target as each copy runs (RPCUtil.MapUser matches login names),
  /// so the program keeps no user mappings between sessions.
  /// </summary>
  public static class SPUserMappings
  {
    /// <summary>
    /// Last in the save chain when the main window closes. There are no kept mappings, so nothing
    /// is written.
    /// </summary>
    public static void SaveGlobalSettings()
    {
    }
  }
}
