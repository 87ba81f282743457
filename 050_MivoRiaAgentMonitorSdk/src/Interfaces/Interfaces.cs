/*
 * Event arguments for host control notifications, each tied to a WebDriver session id with a
 * message code and content; the error variant fixes the code to "error".
 */
namespace MivoRia.Agent.Monitor.Sdk.Interfaces;

using System;
using System.Web;
using Agent.Domain.ValueTypes.Time;
using DataTypes;
using Entities;
using Monitor.Domain.DataTypes;
using Monitor.Domain.Entities;

public class HostControlErrorEventArgs: HostControlEventArgs
{
  public string ErrorCode { get; }

  public string ErrorMessage { get; }

  public HostControlErrorEventArgs(WebDriverSessionId sessionId, string errorCode, string errorMessage)
    : base(sessionId, "error", $"{errorCode}:{errorMessage}")
  {
    ErrorCode    = errorCode;
    ErrorMessage = errorMessage;
  }
}

public class HostControlEventArgs: EventArgs
{
  public HostControlEventArgs(WebDriverSessionId sessionId, string msgCode, string msgContent)
  {
    SessionId    = sessionId;
    MessageCode  = msgCode;
    MessageContent = msgContent;
  }

  public WebDriverSessionId SessionId { get; }

  public string MessageCode { get; }

  public string MessageContent { get; }
}
