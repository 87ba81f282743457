/*
 * Base for registry entries that identify an extractor by an int id, an optional secondary id, a
 * string key or a formula, together with name, description and helper slots. UniqueLookupKey
 * builds one identifying string from those fields through GetUniqueLookupKey and caches it, and
 * CompareTo orders entries by name and then by the identifying fields. Derived registries choose a
 * constructor by how the entry is identified: enum member, int id or string key.
 */
using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
    public abstract class OrchestraExtractorRegistry
      : IComparable<OrchestraExtractorRegistry>, IOrchestraExtractorRegistry
    {
        /// <summary>
        /// JsonKeyLookupId and JsonKeyLookupIdSecondary also serve as labels inside the
        /// GetUniqueLookupKey strings.
        /// </summary>
        public const string JsonKeyDescription = "desc";
        public const string JsonKeyFormula = "formula";
        public const string JsonKeyLookupId = "id";
        public const string JsonKeyLookupIdSecondary = "id2";
        public const string JsonKeyLookupKey = "key";
        public const string JsonKeyName = "name";

        /// <summary>
        /// Filled on the first UniqueLookupKey read and never reset, so LookupKey, Formula,
        /// LookupId, LookupIdSecondary and IsReserved must hold their final values before that
        /// read.
        /// </summary>
        private string _uniqueLookupKey;

        public string Description
        {
            get;
            set;
        }

        public string Formula
        {
            get;
            set;
        }

        public bool? IsSortableAscending
        {
            get;
            set;
        }

        public Func<IOrchestraExtractor, IOrchestraQueryable, object> HelperAction
        {
            get;
            set;
        }

        public object HelperObject
        {
            get;
            set;
        }

        public bool IsReserved
        {
            get;
            set;
        }

        public int LookupId
        {
            get;
            set;
        }

        public int? LookupIdSecondary
        {
            get;
            set;
        }

        public string LookupKey
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string UniqueLookupKey
        {
            get
            {
                if (null == _uniqueLookupKey)
                {
                    _uniqueLookupKey = GetUniqueLookupKey(
                        LookupKey,
                        Formula,
                        LookupId,
                        LookupIdSecondary,
                        IsReserved);
                }
                return (_uniqueLookupKey);
            }
        }

        protected OrchestraExtractorRegistry()
        {
        }

        /// <summary>
        /// Uses the member's number and name: a member Latency = 7 gives LookupId 7 and Name
        /// "Latency". Convert.ToInt32 throws OverflowException for a value outside the int range.
        /// </summary>
        protected OrchestraExtractorRegistry(Enum lookup, string description, bool isReserved = false)
            : this (
                System.Convert.ToInt32(lookup),
                lookup.ToString(),
                description,
                isReserved
                )
        {
        }

        /// <summary>
        /// LookupKey stays null here, so the unique key is id-based unless a Formula or key is set
        /// later.
        /// </summary>
        protected OrchestraExtractorRegistry(
            int lookupId,
            string name,
            string description,
            bool isReserved = false)
        {
            LookupId = lookupId;
            Name = name;
            Description = description;
            IsReserved = isReserved;
        }

        /// <summary>
        /// LookupId stays 0 here; a non-empty key takes precedence in GetUniqueLookupKey in any
        /// case.
        /// </summary>
        protected OrchestraExtractorRegistry(
            string lookupkey,
            string name,
            string description,
            bool isReserved = false)
        {
            LookupKey = lookupkey;
            Name = name;
            Description = description;
            IsReserved = isReserved;
        }

        /// <summary>
        /// IsSortableAscending and the helper members are not copied.
        /// </summary>
        protected OrchestraExtractorRegistry(OrchestraExtractorRegistry copyFrom)
        {
            // The cached unique key is not copied, so the copy builds its own on first read.
            Description = copyFrom.Description;
            Formula = copyFrom.Formula;
            Name = copyFrom.Name;
            LookupId = copyFrom.LookupId;
            LookupIdSecondary = copyFrom.LookupIdSecondary;
            LookupKey = copyFrom.LookupKey;
            IsReserved = copyFrom.IsReserved;
        }

        /// <summary>
        /// Checks in order: non-empty key, then non-empty formula, then ids. Examples: key "cpu"
        /// gives "key=cpu"; no key and formula "a/b" give "formula=a/b"; otherwise id 7 with
        /// secondary 3 gives "id=7;id2=3", and the same entry when reserved gives "id=r7" because a
        /// reserved entry drops the secondary id.
        /// </summary>
        public static string GetUniqueLookupKey(
            string lookupKey,
            string formula,
            int lookupId,
            int? lookupIdSecondary,
            bool isReserved)
        {
            string result = null;
            if (!String.IsNullOrEmpty(lookupKey))
            {
                result = "key=" + lookupKey;
            }
            else if (!String.IsNullOrEmpty(formula))
            {
                result = "formula=" + formula;
            }
            else
            {
                result = String.Format(
                    "{0}={1}{2}",
                    JsonKeyLookupId,
                    (isReserved ? "r" : String.Empty),
                    lookupId);
                if (lookupIdSecondary.HasValue && !isReserved)
                {
                    result = result + String.Format(
                                ";{0}={1}",
                                JsonKeyLookupIdSecondary,
                                lookupIdSecondary.Value);
                }
            }
            return (result);
        }

        #region IComparable<OrchestraExtractorRegistry> Members

        /// <summary>
        /// Compares Name ignoring case, then LookupId, then LookupKey ignoring case, then the
        /// secondary id with null read as 0, so a null and a 0 secondary id compare equal. other is
        /// dereferenced directly, so it must not be null.
        /// </summary>
        public int CompareTo(OrchestraExtractorRegistry other)
        {
            int result = String.Compare(Name, other.Name, true);
            if (0 == result)
            {
                result = LookupId.CompareTo(other.LookupId);
                if (0 == result)
                {
                    result = String.Compare(LookupKey, other.LookupKey, true);
                    if (0 == result)
                    {
                        result = LookupIdSecondary.GetValueOrDefault().CompareTo(other.LookupIdSecondary.GetValueOrDefault());                        
                    }
                }
            }
            return (result);
        }

        #endregion
    }
}
