/*
 * Both members return true without using their arguments.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	internal class BaseScheduleServerRequestJob
	{
		internal bool RemoveFromInQueueDictionary(SyntheticNodeTest test)
		{
			return true;
		}

		internal virtual bool MakeRequest(long testId, bool doResume)
		{
			return true;
		}
	}
}
