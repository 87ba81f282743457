/*
 * Holds one request entry: its URL, header text, optional post data, MiniHarEntryFlags and a link
 * to a redirect entry, so entries can chain through Redirection. Post data is kept in a protected
 * list, and both public views forward to it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class TestHarEntry : ITestHarEntry, ITestHarEntryMutable
    {
        #region Implementation of ITestHarEntryMutable

        protected List<byte> PostDataMutable { get; private set; }

        public MiniHarEntryFlags Flags { get; set; }

        public ITestHarEntry Redirection { get; set; }

        public string RequestHeaders { get; set; }

        public Uri Url { get; set; }

        MiniHarEntryFlags ITestHarEntryMutable.Flags
        {
            get => Flags;
            set => Flags = value;
        }

        /// <summary>
        /// The getter returns the internal list itself; the setter stores a copy.
        /// </summary>
        public IReadOnlyList<byte> PostData
        {
            get => PostDataMutable;
            set => PostDataMutable = value?.ToList();
        }

        IList<byte> ITestHarEntryMutable.PostData
        {
            get => PostDataMutable;
            // Unlike the list setters in TestHar and ProxyConfig, this one copies directly, so any
            // IList<byte> works without a cast and null stays null.
            set => PostDataMutable = value?.ToList();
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
        #endregion
    }
}
