using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.CaptureServer.Library;

namespace HawkData.Tests;

public class ImageCaptureDataTests
{
    [Fact]
    public void JsonOfAnImageWithNoCompletedBytesReadsBack()
    {
        // the writer leaves out the completed-bytes key while the image has not finished loading
        var written = new ImageCaptureData { SubId = 2, TimeOffsetMSec = 1500, Width = 640, Height = 480 };
        written.Write(out JsonObject json);

        var read = new ImageCaptureData();
        read.Read(json);

        Assert.Equal(2, read.SubId);
        Assert.Equal(1500, read.TimeOffsetMSec);
        Assert.Equal(640, read.Width);
        Assert.Equal(480, read.Height);
        Assert.Equal(0, read.CompletedResponseBytes);
    }
}
