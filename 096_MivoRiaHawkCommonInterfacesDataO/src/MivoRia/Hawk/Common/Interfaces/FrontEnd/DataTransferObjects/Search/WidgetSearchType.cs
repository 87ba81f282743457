/*
 * Widget search filter values. All is 0, and the others are 5 and 8.
 */
namespace MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search
{    
    public enum WidgetSearchType
    {
        All = 0,
        Synthetic = 5,
        Glimpse = 8
    }
}
