/*
 * Recognises an XPath of the single form //tag[@attribute=value] and turns it into a record of
 * tag, attribute name, attribute value and a category telling whether the attribute is id, name or
 * another one. TryCreate does the parsing and is the only place that derives the category; the
 * constructors and setters store values as given.
 */
using System;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
	public class SyntheticTransactionStepItemTagAttributeData
	{
		private const string BadAttributeStartsWithOn = "on";

		/// <summary>
		/// The tag may be '*', and the value may not contain '@' or ']', so predicates with more
		/// than one condition do not match.
		/// </summary>
		private static readonly Regex RegexXPathTagWithAttribute = new Regex(@"^//(\*|[a-z]\w*)\[\@([a-z]\w*)=(\S[^\@\]]*)\]$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private SyntheticTransactionStepItemTagAttributeType _tagAttributeType;

		private string _tag;
		private string _attributeName;
		private string _attributeValue;

		public string AttributeName
		{
			get
			{
				return _attributeName;
			}

			set
			{
				_attributeName = value;
			}
		}

		public string AttributeValue
		{
			get
			{
				return _attributeValue;
			}

			set
			{
				_attributeValue = value;
			}
		}

		public string Tag
		{
			get
			{
				return _tag;
			}

			set
			{
				_tag = value;
			}
		}

		public SyntheticTransactionStepItemTagAttributeType TagAttributeType
		{
			get
			{
				return _tagAttributeType;
			}

			set
			{
				_tagAttributeType = value;
			}
		}


		public SyntheticTransactionStepItemTagAttributeData()
		{
		}

		public SyntheticTransactionStepItemTagAttributeData(SyntheticTransactionStepItemTagAttributeType tagAttributeType, string tag, string attributeName, string attributeValue)
		{
			_tagAttributeType = tagAttributeType;
			_tag = tag;
			_attributeName = attributeName;
			_attributeValue = attributeValue;
		}

		public static bool TryCreate(string xpath, out SyntheticTransactionStepItemTagAttributeData tagAttributeData)
		{
			tagAttributeData = null;

			// A null path is treated as empty, so it simply fails to match.
			Match match = RegexXPathTagWithAttribute.Match(xpath ?? string.Empty);
			if (match.Success)
			{
				string tag = match.Groups[1].ToString();
				string attributeName = match.Groups[2].ToString();
				string attributeValue = match.Groups[3].ToString().Trim();
				// Quotes are removed only when the value has at least two characters and starts
				// and ends with the same quote, so 'user' becomes user while 'user" is kept.
				if (1 < attributeValue.Length)
				{
					char firstChar = attributeValue[0];
					char lastChar = attributeValue[attributeValue.Length - 1];
					if (firstChar.Equals(lastChar) && (firstChar.Equals('\'') || firstChar.Equals('"')))
					{
						attributeValue = attributeValue.Substring(1, attributeValue.Length - 2).Trim();
					}
				}

				// Empty values and attribute names starting with "on" in any case, such as
				// onclick, yield no data.
				if (0 < attributeValue.Length && !attributeName.StartsWith(BadAttributeStartsWithOn, StringComparison.OrdinalIgnoreCase))
				{
					tagAttributeData = new SyntheticTransactionStepItemTagAttributeData();
					tagAttributeData._tag = tag;
					tagAttributeData._attributeName = attributeName;
					tagAttributeData._attributeValue = attributeValue;

					// For "//input[@ID='q']" this gives tag input, attribute ID, value q and type
					// TagId.
					if (string.Equals("id", tagAttributeData._attributeName, StringComparison.OrdinalIgnoreCase)) tagAttributeData._tagAttributeType = SyntheticTransactionStepItemTagAttributeType.TagId;
					else if (string.Equals("name", tagAttributeData._attributeName, StringComparison.OrdinalIgnoreCase)) tagAttributeData._tagAttributeType = SyntheticTransactionStepItemTagAttributeType.TagName;
					else tagAttributeData._tagAttributeType = SyntheticTransactionStepItemTagAttributeType.TagOther;
				}
			}

			// True exactly when data was built; otherwise the out value stays null.
			return (null != tagAttributeData);
		}
	}
}
