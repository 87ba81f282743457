/*
 * Checks that setting the latest version on the first step of a chained result also updates a
 * later step reached through NextStep when the first step has no waterfalls.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeEmulatedTestResultsDataTests
{
    [Fact]
    public void Setting_the_latest_version_reaches_later_steps_when_the_first_has_no_waterfalls()
    {
        // The second step starts at version 1 through a test-only setter, so the assertion shows a
        // change.
        var second = new SyntheticNodeEmulatedTestResultsData { VersionSNEForUnitTest = 1 };
        var first = new SyntheticNodeEmulatedTestResultsData { NextStep = second };

        first.SetToLatestVersion();

        Assert.Equal(SyntheticNodeEmulatedTestResultsData.CurrentVersionValueSNE, second.VersionSNE);
    }
}
