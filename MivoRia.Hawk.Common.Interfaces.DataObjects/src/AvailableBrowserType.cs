namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the browser options that can be attributed to a test.
/// </summary>
public enum AvailableBrowserType
{
/// <summary>
/// None at 0 is the value an unset field holds; browsers keep fixed numbers 1 to 5, so new ones go
/// after Chrome.
/// </summary>
None = 0,

/// <summary>
/// Microsoft Internet Explorer
/// </summary>
IE = 1,

/// <summary>
/// Mozilla Firefox
/// </summary>
Firefox = 2,

/// <summary>
/// Opera Web Browser
/// </summary>
Opera = 3,

/// <summary>
/// Apple Safari
/// </summary>
Safari = 4,

/// <summary>
/// Google Chrome
/// </summary>
Chrome = 5 

}
}
