/*
 * Defines the identifiers for commands covering dialogs, notifications, change events and window
 * actions, numbered implicitly by their position.
 */
namespace sydeTix.Presentation.Server
{
	public enum ServerCommandId
	{
		/// <summary>
		/// Value 0; inserting or reordering members renumbers every later one, up to HideMainWindow
		/// at 20.
		/// </summary>
		ShowInDetailsSection,
		MessageBoxEx,
		MessageComboBox,
		MessageProgress,
		MessageToast,
		OnAppsChanged,
        OnCblChanged,
		OnCloseApplication,
		OnConflictDetectorChanged,
		OnDialSessionTimeout,
		OnDispose,
		OnEventActionsChanged,
		OnVpnStateChanged,
		PromptCredentials,
		ShowGenericWindow,
		ShowHelp,
		ShowDial,
		ShowMainWindow,
		ShowOptions,
		ShutdownForUpdate,
		HideMainWindow
	}
}
