namespace Daltara.Halo_2.Settings
{
    /// <summary>
    /// The paths of the main-menu, shared and single-player shared maps, which hold the raw data
    /// whose pointers have their top bits set. They are copied from the program's settings.
    /// </summary>
    public class Settings
    {
        public static string MainMenuLocation;
        public static string SharedLocation;
        public static string SPSharedLocation;

        public static void LoadMapLocations()
        {
            WindowsFormsApplication1.Properties.Settings settings = WindowsFormsApplication1.Properties.Settings.Default;
            MainMenuLocation = settings.MainMenuLocation;
            SharedLocation = settings.SharedLocation;
            SPSharedLocation = settings.SPSharedLocation;
        }
    }
}
