namespace sydeTix.Presentation.Input
{
    // System
    using System.Windows.Input;

    /// <summary>
    /// Window commands.
    /// </summary>
    public static class WindowCommands
    {
        /// <summary>
        /// Maximize command.
        /// </summary>
        public static readonly RoutedUICommand Maximize =
            new RoutedUICommand("Maximize Window", "Maximize", typeof(WindowCommands));

        /// <summary>
        /// Minimize command.
        /// </summary>
        public static readonly RoutedUICommand Minimize =
            new RoutedUICommand("Minimize Window", "Minimize", typeof(WindowCommands));

        /// <summary>
        /// Restore command.
        /// </summary>
        public static readonly RoutedUICommand Restore =
            new RoutedUICommand("Restore Window", "Restore", typeof(WindowCommands));
    }
}
