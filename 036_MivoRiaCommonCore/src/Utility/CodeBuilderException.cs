/*
 * Exception for code-building errors, created only through its static factories, which build the
 * message from class names.
 */
using System;

namespace MivoRia.Common.Core.Utility
{
    public class CodeBuilderException : Exception
    {
        
        private CodeBuilderException(string message) : base(message)
        {
        }

        public static CodeBuilderException ClassHasNoNamespace(string className)=>new CodeBuilderException($"Error for className={className}. All class names must have a namespace.");

        /// <summary>
        /// Takes the class name actually popped and the one expected, and puts both in the message.
        /// </summary>
        public static CodeBuilderException InvalidPop(string poppedClassName, string expectedClassName)=>new CodeBuilderException($@"The popped class name was not expected: poppped className={poppedClassName}, expected className={expectedClassName}.");

    }
}
