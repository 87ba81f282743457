using System;

namespace MivoRia.Agent.Services.Messages
{
    /// <summary>
    ///     Indicates if the Properties of a Message Interface are a Request, Response, or Message, and should the
    ///     contents of this Message be traced while running in Console mode.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Interface,
        Inherited = false,
        AllowMultiple = false)]
    public sealed class MessageStyleAttribute : Attribute
    {
        public MessageDirection Direction { get; private set; }
        public MessageVisibility Visibility { get; private set; }

        public MessageStyleAttribute(
            MessageDirection messageDirection,
            MessageVisibility messageVisibility)
        {
            Direction = messageDirection;
            Visibility = messageVisibility;
        }
    }
}
