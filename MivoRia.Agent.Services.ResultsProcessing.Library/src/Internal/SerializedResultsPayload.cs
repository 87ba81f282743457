/*
 * Holds one serialized results byte array together with the test type, test ID, division ID and
 * monitor type it belongs to; every value is fixed at construction.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal class SerializedResultsPayload
{
	public SerializedResultsPayload(byte[] data, TestIdType testType, long testId, int divisionId, AvailableMonitorType monitorType)
	{
		// A null or zero-length array throws, so Data is never empty; the array reference is
		// stored as given, not copied.
		if (data == null || data.Length == 0)
		{
			throw new ArgumentException("Serialized results data must not be empty.", nameof(data));
		}

		Data = data;
		TestType = testType;
		TestId = testId;
		DivisionId = divisionId;
		MonitorType = monitorType;
	}

	public byte[] Data
	{
		get;
	}

	public TestIdType TestType
	{
		get;
	}

	public long TestId
	{
		get;
	}

	public int DivisionId
	{
		get;
	}

	public AvailableMonitorType MonitorType
	{
		get;
	}
}
