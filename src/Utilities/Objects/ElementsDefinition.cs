using UnityEngine;
using TalviNia;

namespace Utilities.Objects
{
	/// <summary>
	/// Base of the screen and module contexts: finds their named UI elements among their
	/// descendants, inactive ones included, and sets what those elements show. Elements names the
	/// elements a context hides and shows as a set; contexts with such a set declare their own.
	/// </summary>
	public class ElementsDefinition : MonoBehaviour
	{
		public enum Elements
		{
		}

		public GameObject GetElement(string name)
		{
			return GetElement(name, false);
		}

		/// <summary>
		/// The first descendant called name, or null; a missing element is reported unless it is
		/// optional.
		/// </summary>
		public GameObject GetElement(string name, bool optional)
		{
			GameObject element = GameObjectHelpers.FindChildWithName(gameObject, name);
			if (element == null && !optional)
			{
				Debug.LogWarning("[" + GetType().Name + "] " + gameObject.name + " has no element " + name);
			}
			return element;
		}

		public T GetElement<T>(string name) where T : Component
		{
			GameObject element = GetElement(name, false);
			return element != null ? element.GetComponent<T>() : null;
		}

		public UILabel GetLabel(string name)
		{
			return GetElement<UILabel>(name);
		}

		public UISprite GetSprite(string name)
		{
			return GetElement<UISprite>(name);
		}

		public UISlicedSprite GetSlicedSprite(string name)
		{
			return GetElement<UISlicedSprite>(name);
		}

		public UITexture GetUITexture(string name)
		{
			return GetElement<UITexture>(name);
		}

		public LocaliseLabel GetLocaliseLabel(string name)
		{
			return GetElement<LocaliseLabel>(name);
		}

		public SpriteController GetSpriteController(string name)
		{
			return GetElement<SpriteController>(name);
		}

		/// <summary>
		/// Shows the named sprite from the element's atlas; an empty name shows none.
		/// </summary>
		public void SetImage(string name, string spriteName)
		{
			GetSprite(name).spriteName = spriteName;
		}

		public void SetText(string name, string text)
		{
			GetLabel(name).text = text;
		}

		public void SetTextLocID(string name, string locID, TextCaseFormat format)
		{
			string text = LocManager.Instance.GetLocString(locID);
			if (format == TextCaseFormat.Upper)
			{
				text = text.ToUpper();
			}
			else if (format == TextCaseFormat.Lower)
			{
				text = text.ToLower();
			}
			SetText(name, text);
		}
	}
}
