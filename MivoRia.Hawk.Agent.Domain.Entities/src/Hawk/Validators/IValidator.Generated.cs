/*
 * Declares a single-method contract for checking a value of type T.
 */
using System.CodeDom.Compiler;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
	public interface IValidator<T>
	{
		void Validate(T value);
	}
}
