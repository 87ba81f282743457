/*
 * Schedule slippage states numbered 0 to 5; despite the hex notation they are not bits, since
 * Request | Response gives 3, which is ResponseRetry.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum ScheduleSlippage
    {
        None                                           = 0x00000000,
        Request                                        = 0x00000001,
        Response                                       = 0x00000002,
        ResponseRetry                                  = 0x00000003,
        ResponseRecovered                              = 0x00000004,
        OK                                             = 0x00000005,
    }
}
