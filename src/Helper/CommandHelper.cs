/*
 * Keeps one instance of each window command in static readonly fields, created when the class is
 * first used, so every binding shares the same command objects.
 */
using JetDrive.View.Commands;

namespace JetDrive.Helper {
    public static class CommandHelper {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();
        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();
        public static readonly MinimizeApplicationCommand MinimizeApplication = new MinimizeApplicationCommand();
        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
        public static readonly ShowSettingsScreenCommand ShowSettingsScreen = new ShowSettingsScreenCommand();
    }
}
