namespace MivoRia.Agent.Dto.Exceptions
{
	/// <summary>
	/// Records both ends of a failed field conversion so logs show which feed value broke which
	/// agent setting.
	/// </summary>
	public class DtoConversionException : ApplicationException
	{
        public string DestinationEntityName { get; }


        public string DestinationFieldName { get; }


        public Type DestinationType { get; }


        public string SourceEntityName { get; }


        public string SourceFieldName { get; }


        public string SourceType { get; }


        public object SourceValue { get; }



        /// <summary>
        /// The message uses Entity.Field, or the entity alone when the field is blank, for example
        /// "ISyntheticNodeTest.PingsPerHop" or "ISyntheticNodeTest".
        /// </summary>
        public DtoConversionException(string srcEntityName, string srcFieldName, string srcType, object srcValue, string dstEntityName, string dstFieldName, Type dstType, Exception innerException) : base($@"DATA CONVERSION ERROR! Error while converting the data from source " +
                                                                                                                                                                                                              $@"'{GetConcatenatedEntityField(srcEntityName, srcFieldName)}' " +
                                                                                                                                                                                                              $@"to destination '{GetConcatenatedEntityField(dstEntityName, dstFieldName)}'.{Environment.NewLine}See the inner exception for more details.", innerException)
        {
            this.SourceEntityName = srcEntityName;
            this.SourceFieldName = srcFieldName;
            this.SourceType = srcType;
            // The raw source value is kept as given, which may be the whole source test for nested
            // maps.
            this.SourceValue = srcValue;
            this.DestinationEntityName = dstEntityName;
            this.DestinationFieldName = dstFieldName;
            this.DestinationType = dstType;
        }


		/// <summary>
		/// A blank field gives only the entity name, and a null entity becomes an empty string in
		/// that case.
		/// </summary>
		private static object GetConcatenatedEntityField(string entity, string field) => string.IsNullOrWhiteSpace(field) ? entity ?? "" : entity + "." + field;
	}
}
