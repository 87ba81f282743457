/*
 * Base for schedule-request jobs whose queue removal and request calls report success without
 * doing anything; only MakeRequest is virtual, so derived jobs can replace it.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class BaseScheduleServerRequestJob
    {
        internal bool RemoveFromInQueueDictionary(SyntheticNodeTest test)
        {
            // Both members ignore their arguments and always return true.
            return true;
        }

        internal virtual bool MakeRequest(long testId, bool doResume)
        {
            return true;
        }

    }
}
