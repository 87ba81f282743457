using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    public interface ITestEnvelopeDataShelf
    {
        /// <summary>
        /// Pairs with Take, which removes the value, so each stored envelope is read at most once.
        /// </summary>
        void Put(string key, ITestEnvelope value);

        /// <summary>
        /// Take a value out of the data shelf.
        /// Once this is done you will never get this value from the shelf again.
        /// </summary>
        ITestEnvelope Take(string key);
    }
}
