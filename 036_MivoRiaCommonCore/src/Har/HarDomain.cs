/*
 * Pairs a domain name with a secure flag so the pair can be compared, written to and read from
 * JSON, and filled with random values. The JSON form is a two-element array: the flag first as
 * integer 1 or 0, then the domain string. Read clears the object before parsing, so a parse that
 * stops early leaves the defaults false and null rather than earlier values.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
    public class HarDomain : IEquatable<HarDomain>, IJsonReaderWriter, IRandomize
    {
        // --------------------------------------------------
        // public members
        //
        // --------------------------------------------------

        public const string RandomizeDomainKey = "HarDomain.Domain";

        public const string RandomizeIsSecureKey = "HarDomain.IsSecure";

        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                _domain = value;
            }
        }

        public bool IsSecure
        {
            get
            {
                return _isSecure;
            }
            set
            {
                _isSecure = value;
            }
        }

        // constructors
        public HarDomain()
        { }

        public HarDomain(bool isSecure, string domain)
        {
            _isSecure = isSecure;
            _domain = domain;
        }

        // IJsonWriter
        //
        public void Write(out JsonObject writer)
        {
            List<JsonObject> jsonParent = new List<JsonObject>(2);
            writer = new JsonObject(jsonParent);

            // The flag is stored as 1L or 0L, so a secure domain becomes [1, domain]; Read turns
            // only the value 1 back into true.
            jsonParent.Add(new JsonObject(_isSecure ? 1L : 0L));
            jsonParent.Add(new JsonObject(_domain));
        }

        // IJsonReader
        public virtual void Read(JsonObject reader)
        {
            Clear();

            IList<JsonObject> jsonParent = reader.ArrayObject;
            // Both bounds are 2, so the array must hold exactly the two elements Write produces;
            // the index below then walks them in that fixed order.
            JsonObject.ValidateArray(jsonParent, 2, 2);
            int index = 0;

            // Any integer other than 1, including a larger one, reads as false.
            _isSecure = (1L == jsonParent[index++].IntegerObject);
            _domain = jsonParent[index++].StringObject;
        }

        // IEquatable
        public bool Equals(HarDomain other)
        {
            // other must not be null, since its fields are read directly. The domain comparison is
            // ordinal and case-sensitive, so two domains that differ only in letter case are
            // unequal.
            bool isEquals =
                _isSecure.Equals(other._isSecure)
                && string.Equals(_domain, other._domain);

            return isEquals;
        }

        // IRandomize
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _isSecure = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSecure);
            this.Domain = RandomizeUtility.RandomString(parameters, RandomizeDomain);
        }

        /// <summary>
        /// Resets to the same values the field initializers give, false and null. Read calls it
        /// first so that no value from an earlier parse survives.
        /// </summary>
        public virtual void Clear()
        {
            _isSecure = false;
            _domain = null;
        }

        // --------------------------------------------------
        // internal members
        //
        // --------------------------------------------------

        // JSON Keys
        internal const string JsonParentKeyDomainPool = "domainPool";

        // --------------------------------------------------
        // private members
        //
        // --------------------------------------------------

        // FIELDS ////////

        private bool _isSecure = false;

        private string _domain = null;

        // RANDOMIZE PARAMETERS ////////

        private static readonly RandomizeParameter RandomizeDomain
            = new EnglishStringRandomizeParameter(RandomizeDomainKey,
                RandomizeStringCase.Any, 8, 32);

        private static readonly RandomizeParameter RandomizeIsSecure
            = new BooleanRandomizeParameter(RandomizeIsSecureKey);
    }
}
