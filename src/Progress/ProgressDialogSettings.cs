namespace DatabaseNoteTaker.Progress
{
	/// <summary>
	/// Options for ProgressDialog.Execute; without them the dialog has no Cancel button.
	/// </summary>
	public class ProgressDialogSettings
	{
		public bool ShowCancelButton { get; set; }
	}
}
