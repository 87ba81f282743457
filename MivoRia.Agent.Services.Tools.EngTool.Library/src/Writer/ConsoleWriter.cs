/*
 * Writes objects to standard output through Console, with WriteLine adding the line terminator.
 */
using System;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Writer
{
    public class ConsoleWriter : IWriter
    {
        public void Write(object obj)
        {
            Console.Write(obj);
        }

        public void WriteLine(object obj)
        {
            Console.WriteLine(obj);
        }
    }
}
