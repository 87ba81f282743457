/*
 * Holds one recorded request as plain settable properties and exposes them through two explicit
 * interface views: a read-only view with getters only, and a mutable view with getters and
 * setters. Both views forward to the same public auto-properties. A value written through the
 * mutable view, or directly through a property, is therefore seen at once through the read-only
 * view. Nothing is copied or validated on the way in or out.
 */
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// A simple minimum-memory data structure to contain one or more pair-wise time measurements, with an array of (warm) entries referenced by an internal cache of unique entries (host and request headers).
    /// </summary>
    internal class MiniHarEntry : IMiniHarEntry, IMiniHarEntryMutable
    {

        #region State

        public MiniHarEntryFlags Flags {get; set;}
        /// <summary>
        /// A short index, so values run from -32768 to 32767. No range check is made on assignment,
        /// and an entry that is never assigned one reads 0.
        /// </summary>
        public short IndexLookupHost { get; set; }
        public short IndexLookupRequestHeaders { get; set; }
        /// <summary>
        /// The read-only view hands back this same array instance, so any caller holding it can
        /// still change its bytes. The property stays null until assigned.
        /// </summary>
        public byte[] PostData {get; set;}
        /// <summary>
        /// Typed as the read-only view, so the mutable setter accepts any implementation and an
        /// entry can refer to another entry. The property stays null until assigned.
        /// </summary>
        public IMiniHarEntry Redirection {get; set;}
        public string RequestHeaders {get; set;}
        public string Url {get; set;}

        #endregion State


        #region StateChange

        #region InterfaceImplementation_IMiniHarEntry

        MiniHarEntryFlags IMiniHarEntry.Flags
        {
            get { return Flags; }
        }


        short IMiniHarEntry.IndexLookupHost
        {
            get { return IndexLookupHost; }
        }


        short IMiniHarEntry.IndexLookupRequestHeaders
        {
            get { return IndexLookupRequestHeaders; }
        }


        byte[] IMiniHarEntry.PostData
        {
            get { return PostData; }
        }


        IMiniHarEntry IMiniHarEntry.Redirection
        {
            get { return Redirection; }
        }


        string IMiniHarEntry.RequestHeaders
        {
            get { return RequestHeaders; }
        }


        string IMiniHarEntry.Url
        {
            get { return Url; }
        }


        #endregion InterfaceImplementation_IMiniHarEntry


        #region InterfaceImplementation_IMiniHarEntryMutable

        MiniHarEntryFlags IMiniHarEntryMutable.Flags
        {
            get { return Flags; }
            set { Flags = value; }
        }


        short IMiniHarEntryMutable.IndexLookupHost
        {
            get { return IndexLookupHost; }
            set { IndexLookupHost = value; }
        }


        short IMiniHarEntryMutable.IndexLookupRequestHeaders
        {
            get { return IndexLookupRequestHeaders; }
            set { IndexLookupRequestHeaders = value; }
        }


        byte[] IMiniHarEntryMutable.PostData
        {
            get { return PostData; }
            set { PostData = value; }
        }


        IMiniHarEntry IMiniHarEntryMutable.Redirection
        {
            get { return Redirection; }
            set { Redirection = value; }
        }


        string IMiniHarEntryMutable.RequestHeaders
        {
            get { return RequestHeaders; }
            set { RequestHeaders = value; }
        }


        string IMiniHarEntryMutable.Url
        {
            get { return Url; }
            set { Url = value; }
        }


        #endregion InterfaceImplementation_IMiniHarEntryMutable

        #endregion StateChange


    }
    /* End Of Class MiniHarEntry */



}
/* End Of File */
