using System;

namespace DatabaseNoteTaker.Model
{
	/// <summary>
	/// A comment needs more status than just its text - it may never have been modified, or it may have been updated and not yet saved.
	/// This lets us do the right thing under various circumstances e.g. resetting it or checking for updates visually when saving a project.
	/// </summary>

	internal class Comment
	{
		string _text = string.Empty;
		public DateTime? WhenChanged = null;


		public Comment(string text)
		{
			_text = text;
			WhenChanged = null;
		}


		public bool HasChanged { get { return WhenChanged != null; } }


		/// <summary>
		/// The value is stored trimmed. WhenChanged is set only when the trimmed text differs, so
		/// whitespace-only edits do not count as changes, and a null value throws.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
				{
				if (_text != value.Trim())
					{
					_text = value.Trim();
					WhenChanged = DateTime.Now;
					}
				}
		}

		public bool HasValue { get { return _text.Length > 0; } }
		}
}
