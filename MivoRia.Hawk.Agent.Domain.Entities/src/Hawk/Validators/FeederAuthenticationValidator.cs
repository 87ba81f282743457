/*
 * Limits the lengths of an authentication record's alias, key, password and username, treating
 * null as length 0, and then requires Id to be 1 or more. The first failing check throws
 * ArgumentOutOfRangeException.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederAuthenticationValidator : IValidator<IFeederAuthentication>
    {
        public void Validate(IFeederAuthentication value)
        {
            if ((value.AuthenticationAlias?.Length ?? 0) > 128)
                throw new ArgumentOutOfRangeException("AuthenticationAlias > 128");

            if ((value.AuthenticationKey?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("AuthenticationKey > 64");

            if ((value.AuthenticationPassword?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("AuthenticationPassword > 64");

            if ((value.AuthenticationUsername?.Length ?? 0) > 128)
                throw new ArgumentOutOfRangeException("AuthenticationUsername > 128");

            // An Id of 0 fails even when all the strings passed, so Id must be assigned a positive
            // value before validation.
            if (value.Id < 1)
                throw new ArgumentOutOfRangeException("Id < 1");

            if (value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");
        }
    }
}
