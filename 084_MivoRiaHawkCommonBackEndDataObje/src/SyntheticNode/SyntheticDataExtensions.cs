/*
 * Extension methods that give run number, repeat-view flag, device type id and device id for
 * synthetic node raw data, and some of these for test results. Every method ignores its argument
 * and returns a constant, 0 or false.
 */
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.BackEndDataObjects.J4N;
using MivoRia.Hawk.Common.BackEndDataObjects.J4N.Interfaces;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces;
using Net = System.Net;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Common.Core.IO.Zip;
using MivoRia.Hawk.Common.DataObjects;
using JsonObject = MivoRia.Common.Core.IO.JsonObject;
using MivoRia.Common.Core.User;
using MivoRia.Hawk.Common.BackEnd;
using MivoRia.Hawk.Common.BackEndDataObjects.Common.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Selenium;
using MivoRia.Hawk.Common.BackEndDataObjects.Sender;
using MivoRia.Hawk.Common.BackEndDataObjects.Traceroute;
using MivoRia.Hawk.Common.BackEndDataObjects.Web;
using MivoRia.Hawk.Common.DataObjects.Test;
using MivoRia.Hawk.Common.DataObjectsEF.NetCore.Models.Enums;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Each query has an overload for the interface and one for the concrete
    /// SyntheticNodeMonitorRawData. C# binds to the concrete overload when the variable's static
    /// type is the class, and to the interface overload otherwise; both return the same constant.
    /// </summary>
    public static class SyntheticDataExtensions
    {
        public static byte RunNumber(this ISyntheticNodeMonitorRawData nodeMonitorRawData) => 0;

        public static bool IsRepeatView(this ISyntheticNodeMonitorRawData nodeMonitorRawData) => false;
        public static byte RunNumber(this SyntheticNodeMonitorRawData nodeMonitorRawData) => 0;

        public static bool IsRepeatView(this SyntheticNodeMonitorRawData nodeMonitorRawData) => false;

        public static int DeviceTypeId(this ISyntheticNodeMonitorRawData nodeMonitorRawData) => 0;

        public static int DeviceTypeId(this SyntheticNodeMonitorRawData nodeMonitorRawData) => 0;

        public static int DeviceId(this ISyntheticNodeMonitorRawData nodeMonitorRawData) => 0;

        public static int DeviceId(this SyntheticNodeMonitorRawData nodeMonitorRawData) => 0;

        /// <summary>
        /// Test results get only device type, run number and repeat view; there is no DeviceId
        /// overload for ITestResultsData.
        /// </summary>
        public static int DeviceTypeId(this ITestResultsData results) => 0;

        public static byte RunNumber(this ITestResultsData results) => 0;

        /// <summary>
        /// Always false, matching the raw-data overloads, so callers treat every result as a first
        /// view.
        /// </summary>
        public static bool IsRepeatView(this ITestResultsData results) => false;
    }
}
