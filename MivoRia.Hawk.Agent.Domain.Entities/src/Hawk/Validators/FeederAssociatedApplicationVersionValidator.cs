/*
 * Validates an associated application version item by range-checking its type ids, version string
 * length, Id and object fields in order. The first failure throws ArgumentOutOfRangeException,
 * with a short text such as 'Id > int.max' as ParamName.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederAssociatedApplicationVersionValidator : IValidator<IFeederAssociatedApplicationVersion>
    {
        public void Validate(IFeederAssociatedApplicationVersion value)
        {
            // A non-zero build type below 1 throws, so the accepted values are 0, 1 and 2.
            if ((int)value.ApplicationBuildTypeId != 0 && (int)value.ApplicationBuildTypeId < 1)
                throw new ArgumentOutOfRangeException("ApplicationBuildTypeId < 1");

            if ((int)value.ApplicationBuildTypeId > 2)
                throw new ArgumentOutOfRangeException("ApplicationBuildTypeId > 2");

            // Same rule here: ApplicationConfigurationTypeId accepts 0 through 4.
            if ((int)value.ApplicationConfigurationTypeId != 0 && (int)value.ApplicationConfigurationTypeId < 1)
                throw new ArgumentOutOfRangeException("ApplicationConfigurationTypeId < 1");

            if ((int)value.ApplicationConfigurationTypeId > 4)
                throw new ArgumentOutOfRangeException("ApplicationConfigurationTypeId > 4");

            // The value is compared after a cast to byte; a byte value of 22 or more throws the
            // second check, leaving 0 to 21.
            if ((byte)value.ApplicationTypeId != 0 && (byte)value.ApplicationTypeId < 0)
                throw new ArgumentOutOfRangeException("ApplicationTypeId < 0");

            if ((byte)value.ApplicationTypeId > 21)
                throw new ArgumentOutOfRangeException("ApplicationTypeId > 21");

            // Version strings of up to 64 characters pass; null counts as length 0.
            if ((value.ApplicationVersion?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("ApplicationVersion > 64");

            // Unlike several other Id checks in these validators, no lower limit of 1 applies
            // here, so an Id of 0 passes.
            if (value.Id < int.MinValue)
                throw new ArgumentOutOfRangeException("Id < int.min");

            if (value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            if (value.ObjectId != 0 && value.ObjectId < long.MinValue)
                throw new ArgumentOutOfRangeException("ObjectId < long.min");

            if (value.ObjectId > long.MaxValue)
                throw new ArgumentOutOfRangeException("ObjectId > long.max");

            if ((int)value.ObjectTypeId != 0 && (int)value.ObjectTypeId < 0)
                throw new ArgumentOutOfRangeException("ObjectTypeId < 0");

            if ((int)value.ObjectTypeId > 160)
                throw new ArgumentOutOfRangeException("ObjectTypeId > 160");
        }
    }
}
