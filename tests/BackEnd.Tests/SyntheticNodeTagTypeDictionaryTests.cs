using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeTagTypeDictionaryTests
{
    [Fact]
    public void A_redirect_past_the_tag_type_cap_is_counted_once()
    {
        var dictionary = new SyntheticNodeTagTypeDictionary();
        for (int tagType = 1; tagType <= SyntheticNodeTagTypeDictionary.MaxTagTypes; tagType++)
            dictionary.Add((AvailableTagType)tagType, new SyntheticNodeWaterfallMetric("http://127.0.0.1/" + tagType) { ReturnCode = 200 });

        // one more tag type goes to the reserved "other" entry; its one redirect counts once
        dictionary.Add((AvailableTagType)(SyntheticNodeTagTypeDictionary.MaxTagTypes + 1), new SyntheticNodeWaterfallMetric("http://127.0.0.1/moved") { ReturnCode = 302 });

        Assert.Equal(1, dictionary.CountRedirects);
    }
}
