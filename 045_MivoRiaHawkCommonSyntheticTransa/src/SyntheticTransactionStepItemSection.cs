/*
 * Parses a compact element selector into a tag name, an optional positional index, an attribute
 * key, a comparison operator and an attribute value, then tests XML elements against it. Parse
 * fills the fields through the property setters, so tag names and keys are stored lower-cased
 * while values keep their case. ValidateNode reads those fields later and hands each attribute
 * test to ValidateNodeAttribute, which compares ordinally and case-sensitively.
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
	/// <summary>
	/// Chooses how ValidateNodeAttribute compares the element's attribute with AttributeValue;
	/// Parse maps '=' to Equals, '&lt;' to Left and '^' to Contains.
	/// </summary>
	public enum SyntheticTransactionStepItemSectionOperator
	{
		Equals,
		Left,
		Contains
	}
	public class SyntheticTransactionStepItemSection
	{
		private bool _searchAnyChildren = false;
		
		private int _tagIndex;

		private string _attributeKey = null;

		private string _attributeValue = null;

		private string _tagName = null;

		private SyntheticTransactionStepItemSectionOperator _operator = SyntheticTransactionStepItemSectionOperator.Equals;

		/// <summary>
		/// A tag name, then a bracketed index of one to three digits, then any remainder, as in
		/// "input[2]: type=text".
		/// </summary>
		private static readonly Regex RegexTagWithBrackets = new Regex(@"^([a-z]\w*)\s*(\[\s*\d{1,3}\s*\])(.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// A tag name, a colon, then a key-operator-value expression; this is tried only when the
		/// bracketed form does not match.
		/// </summary>
		private static readonly Regex RegexTagWithoutBrackets = new Regex(@"^([a-z]\w*)\s*:\s*([a-z][\w\.]*\s*[=\^\<]\s*\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexTagWithKey = new Regex(@"^([a-z]\w*)\s*\:\s*([a-z][\w\.]*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexBrackets = new Regex(@"^\[\s*(\d{1,3})\s*\]$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// The key may hold letters, digits, underscores and dots; the value must start with a
		/// non-space character.
		/// </summary>
		private static readonly Regex RegexKeyOperatorValue = new Regex(@"^([a-z][\w\.]*)\s*([=\^\<])\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public string AttributeKey
		{
			get
			{
				return _attributeKey;
			}

			set
			{
				if (null != value)	_attributeKey = value.ToLowerInvariant();
				else				_attributeKey = null;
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

		public bool CheckTag
		{
			get
			{
				return !string.IsNullOrEmpty(_tagName);
			}
		}

		/// <summary>
		/// Zero means no index was given, so only a positive index asks for a positional match.
		/// </summary>
		public bool CheckTagIndex
		{
			get
			{
				return 0 < _tagIndex;
			}
		}

		public bool CheckAttributeKey
		{
			get
			{
				return !string.IsNullOrEmpty(_attributeKey);
			}
		}

		public bool CheckAttributeValue
		{
			get
			{
				return !string.IsNullOrEmpty(_attributeValue);
			}
		}

		/// <summary>
		/// True for a bare word such as "item", which ValidateNode then looks up in the id and name
		/// attributes.
		/// </summary>
		public bool CheckIdOrNameOnly
		{
			get
			{
				return (!string.IsNullOrEmpty(_attributeValue) && !CheckTag && !CheckAttributeKey);
			}
		}

		public SyntheticTransactionStepItemSectionOperator Operator
		{
			get
			{
				return _operator;
			}

			set
			{
				_operator = value;
			}
		}

		public bool SearchAnyChildren
		{
			get
			{
				return _searchAnyChildren;
			}

			set
			{
				_searchAnyChildren = value;
			}
		}

		public int TagIndex
		{
			get
			{
				return _tagIndex;
			}

			set
			{
				// Negative values are ignored and the previous index is kept.
				if (!(value < 0)) _tagIndex = value;
			}
		}

		public string TagName
		{
			get
			{
				return _tagName;
			}

			set
			{
				if (null != value)	_tagName = value.ToLowerInvariant();
				else				_tagName = null;
			}
		}

		public SyntheticTransactionStepItemSection()
		{
		}

		/// <summary>
		/// Returns null for null or empty input. For "input[2]: type=text" it sets TagName "input",
		/// TagIndex 2, AttributeKey "type", Operator Equals and AttributeValue "text"; "item"
		/// matches no pattern and becomes the AttributeValue alone.
		/// </summary>
		public static SyntheticTransactionStepItemSection Parse(string data)
		{
			if (string.IsNullOrEmpty(data)) return null;

			SyntheticTransactionStepItemSection returned = new SyntheticTransactionStepItemSection();

			Match match = RegexTagWithBrackets.Match(data);
			if (match.Success)
			{
				returned.TagName = match.Groups[1].ToString();
				string brackets = match.Groups[2].ToString();
				data = match.Groups[3].ToString().Trim();

				if (!string.IsNullOrEmpty(brackets))
				{
                    match = RegexBrackets.Match(brackets);
                    if (match.Success)
                    {
                        int tagIndex;
						if (int.TryParse(match.Groups[1].ToString(), out tagIndex)) returned.TagIndex = tagIndex;
                    }
                }

                // The bracket regex leaves any separating colon in the remainder, so it is
                // stripped before the key-operator-value match.
                if (!string.IsNullOrEmpty(data) && data[0].Equals(':')) data = data.Substring(1).TrimStart();
			}
			else
			{
				match = RegexTagWithoutBrackets.Match(data);
				if (match.Success)
				{
					returned.TagName = match.Groups[1].ToString();
					data = match.Groups[2].ToString();
				}
			}

			match = RegexKeyOperatorValue.Match(data);
			if (match.Success)
			{
				returned.AttributeKey = match.Groups[1].ToString();
				char operatorChar = match.Groups[2].ToString()[0];
				returned.AttributeValue = match.Groups[3].ToString();

				// '=' needs no case because Operator already defaults to Equals.
				switch (operatorChar)
				{
					case '<':
						returned.Operator = SyntheticTransactionStepItemSectionOperator.Left;
						break;
					case '^':
						returned.Operator = SyntheticTransactionStepItemSectionOperator.Contains;
						break;
				}

				if (!returned.CheckTag)
				{
					match = RegexTagWithKey.Match(returned.AttributeKey);
                    if (match.Success)
                    {
                        returned.TagName = match.Groups[1].ToString();
                        returned.AttributeKey = match.Groups[2].ToString().Trim();
                    }
                }
			}
			else if (!returned.CheckTag)
			{
				returned.AttributeValue = data;
			}

			return returned;
		}

		/// <summary>
		/// Without an attribute key, the element matches if its id, or failing that its name,
		/// exactly equals AttributeValue; the parsed Operator is not used then.
		/// </summary>
		public bool ValidateNode(XmlElement node)
		{
			bool returned = false;

			if (CheckAttributeKey)
			{
				returned = ValidateNodeAttribute(node, _attributeKey, _operator);
			}
			else
			{
				returned = ValidateNodeAttribute(node, "id", SyntheticTransactionStepItemSectionOperator.Equals);
				if (!returned) returned = ValidateNodeAttribute(node, "name", SyntheticTransactionStepItemSectionOperator.Equals);
			}

			return returned;
		}

		public bool ValidateNodeAttribute(XmlElement node, string key, SyntheticTransactionStepItemSectionOperator op)
		{
			bool returned = false;

			// A missing or empty attribute fails under every operator.
			var value = node.GetAttribute(key);
			if (!string.IsNullOrEmpty(value))
			{
				switch (op)
				{
					case SyntheticTransactionStepItemSectionOperator.Equals:
						returned = string.Equals(value, _attributeValue, System.StringComparison.Ordinal);
						break;
					case SyntheticTransactionStepItemSectionOperator.Left:
						// Left is a prefix test: with AttributeValue "ab", an attribute "abc"
						// matches but "xab" does not.
						returned = (0 == value.IndexOf(_attributeValue, System.StringComparison.Ordinal));
						break;
					case SyntheticTransactionStepItemSectionOperator.Contains:
						returned = (0 <= value.IndexOf(_attributeValue, System.StringComparison.Ordinal));
						break;
				}
			}

			return returned;
		}
	}
}
