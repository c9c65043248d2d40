using System;

namespace DatabaseNoteTaker.Model
{
	/// <summary>
	/// This just lets us create a (potentially) unique id that we can use for tracking database objects in the ToString fields of the UI controls
	/// </summary>

	internal class DatabaseObjectId
	{
		public GroupType GroupType;
		public string Name;


		public DatabaseObjectId(GroupType type, string name)
		{
			GroupType = type;
			Name = name;
		}


		/// <summary>
		/// Parses the "GroupType:Name" form produced by ToString. Only the first colon splits, so
		/// names may contain colons; a string without a colon throws.
		/// </summary>
		public DatabaseObjectId(string idString)
		{
			int ix_firstColon = idString.IndexOf(':');
			GroupType = (GroupType)Enum.Parse(typeof(GroupType), idString.Substring(0, ix_firstColon));
			Name = idString.Substring(ix_firstColon + 1);
		}


		public override string ToString()
		{
			return GroupType.ToString() + ":" + Name;
		}
	}
}
