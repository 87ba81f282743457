/*
 * Declares read-only access to a test's identity, location, mode, run time and limits, plus extra
 * values keyed by string.
 */
using System;
using System.Collections.Generic;

using MivoRia.Agent.Monitor.Domain.DataTypes;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
	public interface ITestData
	{
		DateTime ActualRuntime		{ get; }
		TimeSpan ActualRuntimeOffset{ get; }
		TestId Id					{ get; }
		LocationId LocationId		{ get; }
		TimeSpan MaxRuntimeOverride	{ get; }
		TestMode Mode				{ get; }
		IReadOnlyDictionary<String, object> TestData {	get; }
	}
}
