/*
 * Screenshot results: a settable final snapshot image plus a film strip whose images are added, or
 * removed by index, through bool-returning calls; three flags report errors, error pages and
 * ignored response failures.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IScreenShotResultsData : ITestResultsData
	{
		bool HasError { get; }
		bool HasErrorPage { get; }
		bool HasLoadedIgnoreResponseFailures { get; }

		SyntheticNodeSnapshotImageData FinalImage { get; set; }

		bool AddFilmStripImage(SyntheticNodeSnapshotImageData image);
		bool RemoveFilmStripImage(int index);
	}
}
