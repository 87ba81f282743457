/*
 * Checks a custom test data element. The flag and type enums are cast to int and bounded, and Id
 * must be 1 or more. The first field out of range throws ArgumentOutOfRangeException.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederCustomTestDataElementFlyweightValidator : IValidator<IFeederCustomTestDataElementFlyweight>
    {
        public void Validate(IFeederCustomTestDataElementFlyweight value)
        {
            // 7 is 2^3 − 1, so any combination of the lowest three flag bits passes, and 8 throws.
            if ((int)value.DataBitFlags != 0 && (int)value.DataBitFlags < 0)
                throw new ArgumentOutOfRangeException("DataBitFlags < 0");

            if ((int)value.DataBitFlags > 7)
                throw new ArgumentOutOfRangeException("DataBitFlags > 7");

            // DataType accepts only 0 or 1.
            if ((int)value.DataType != 0 && (int)value.DataType < 0)
                throw new ArgumentOutOfRangeException("DataType < 0");

            if ((int)value.DataType > 1)
                throw new ArgumentOutOfRangeException("DataType > 1");

            // Id is checked after the two type fields, so a bad DataType is reported before an Id
            // of 0.
            if (value.Id < 1)
                throw new ArgumentOutOfRangeException("Id < 1");

            if (value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            if ((int)value.InsightModuleDataType != 0 && (int)value.InsightModuleDataType < 0)
                throw new ArgumentOutOfRangeException("InsightModuleDataType < 0");

            // InsightModuleDataType accepts 0 to 16.
            if ((int)value.InsightModuleDataType > 16)
                throw new ArgumentOutOfRangeException("InsightModuleDataType > 16");

            if ((int)value.SourceType != 0 && (int)value.SourceType < 0)
                throw new ArgumentOutOfRangeException("SourceType < 0");

            if ((int)value.SourceType > 2)
                throw new ArgumentOutOfRangeException("SourceType > 2");
        }
    }
}
