namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// W3C WebDriver element location strategies.
  /// </summary>
  public enum WebDriverElementLocationStrategy
  {
    CssSelector,
    LinkText,
    PartialLinkText,
    TagName,
    XPath
  }

  /// <summary>
  /// A cookie handed to <c>IWebDriverSession.AddCookie</c>.
  /// </summary>
  public class WebDriverCookie
  {
    public string Name { get; set; }

    public string Value { get; set; }
  }
}
