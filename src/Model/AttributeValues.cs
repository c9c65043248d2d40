using System.Collections.Generic;
using System.Linq;

namespace DatabaseNoteTaker.Model
{
	// some of the DatabaseModel classes are odd because XmlSerialize doesn't do two dimensional lists of lists of strings and sorted lists by default ...

	/***** NOTE - This is the mapping from the type specific column definitions to the common column definition used by the UI *****/

	public class AttributeValues : SortedDictionary<string, string>
	{
	}

	/// <summary>
	/// Keyed by attribute name; each value maps field keys such as "name", "type" and "sortOrder"
	/// to strings.
	/// </summary>
	public class AttributeValuesList : SortedDictionary<string, AttributeValues>
	{
	}
}
