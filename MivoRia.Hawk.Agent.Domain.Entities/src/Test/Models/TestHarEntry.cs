/*
 * Holds one entry's flags, URL, request header text and body bytes, plus another entry held as
 * Redirection. Each mutable-interface member forwards to the public property of the same name.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class TestHarEntry : ITestHarEntryMutable
    {
        /// <summary>
        /// Null until PostData is first set; both views' getters then return this same list, so
        /// edits made through the mutable IList show up in the read-only view.
        /// </summary>
        protected List<byte> PostDataMutable { get; private set; }

        #region ITestHarEntryMutable Members

        MiniHarEntryFlags ITestHarEntryMutable.Flags
        {
            get => Flags;
            set => Flags = value;
        }

        IList<byte> ITestHarEntryMutable.PostData
        {
            get => PostDataMutable;
            // Goes through the public setter, so the incoming bytes are copied twice: once here by
            // ToList and again inside that setter.
            set => PostData = value.ToList();
        }

        ITestHarEntry ITestHarEntryMutable.Redirection
        {
            get => Redirection;
            set => Redirection = value;
        }

        string ITestHarEntryMutable.RequestHeaders
        {
            get => RequestHeaders;
            set => RequestHeaders = value;
        }

        Uri ITestHarEntryMutable.Url
        {
            get => Url;
            set => Url = value;
        }

        public MiniHarEntryFlags Flags { get; set; }

        public IReadOnlyList<byte> PostData
        {
            get => PostDataMutable;
            // Copies the bytes, e.g. a 3-byte array becomes a new 3-element list independent of
            // the array; null input throws ArgumentNullException from ToList.
            set => PostDataMutable = value.ToList();
        }

        public ITestHarEntry Redirection { get; set; }
        public string RequestHeaders { get; set; }

        public Uri Url { get; set; }

        #endregion
    }
}
