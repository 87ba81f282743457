/*
 * Groups IConfigParameter items, added singly or as a collection, beside a settable
 * NameValueCollection of the type SetValueFromNameValueCollection takes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IConfigParameterContainer
    {
        NameValueCollection NameValues { get; set; }
        ICollection<IConfigParameter> Parameters { get; }
        void Add(IConfigParameter param);
        void Add(ICollection<IConfigParameter> parameters);
    }
}
