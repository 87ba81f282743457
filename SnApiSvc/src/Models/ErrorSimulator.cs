/*
 * ThrowError always throws a general Exception with the message Test exception.
 */
using System;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class ErrorSimulator
    {
        public static void ThrowError()
        {
            throw new Exception("Test exception");
        }
    }
}
