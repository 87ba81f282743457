/*
 * Reads core server status snapshots, either for one family through a try-pattern lookup or as a
 * list of all statuses.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public interface ICoreServerOperationalStatusReader
{
    bool TryGetStatus(CoreServerFamily family, out CoreServerOperationalStatusSnapshot snapshot);
    IReadOnlyList<CoreServerOperationalStatusSnapshot> GetAllStatuses();
}
