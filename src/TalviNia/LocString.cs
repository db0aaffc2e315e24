using System.Xml.Serialization;

namespace TalviNia
{
	/// <summary>
	/// A reference to a localized string by its id, as the data files hold it.
	/// </summary>
	public class LocString
	{
		[XmlAttribute]
		public string id = string.Empty;

		/// <summary>
		/// The string in the current language.
		/// </summary>
		public string text
		{
			get { return LocManager.Instance.GetLocString(id); }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
