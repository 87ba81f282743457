/*
 * Signals that one source field could not be converted into its destination field. It keeps both
 * ends (entity, field and type) and the value that failed, and it wraps the underlying converter
 * exception as the inner exception. The message names each end as entity.field.
 */
namespace MivoRia.Agent.Dto.Exceptions
{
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
        /// The source type arrives as a type-name string, but the destination type arrives as a
        /// Type object, so SourceType and DestinationType differ in kind.
        /// </summary>
        public DtoConversionException(string sourceEntityName, string sourcePropertyName, string sourcePropertyType, object sourceValue, string targetEntityName, string targetPropertyName, Type targetPropertyType, Exception innerException) : base($@"DATA CONVERSION ERROR! Error while converting the data from source " +
                                                                                                                                                                                                              $@"'{GetConcatenatedEntityField(sourceEntityName, sourcePropertyName)}' " +
                                                                                                                                                                                                              $@"to destination '{GetConcatenatedEntityField(targetEntityName, targetPropertyName)}'.{Environment.NewLine}See the inner exception for more details.", innerException)
        {
            this.SourceEntityName = sourceEntityName;
            this.SourceFieldName = sourcePropertyName;
            this.SourceType = sourcePropertyType;
            this.SourceValue = sourceValue;
            this.DestinationEntityName = targetEntityName;
            this.DestinationFieldName = targetPropertyName;
            this.DestinationType = targetPropertyType;
        }


		/// <summary>
		/// Two inputs give "ISyntheticNodeTest.PingsPerHop": entity ISyntheticNodeTest and field
		/// PingsPerHop. A null, empty or whitespace field yields the entity alone, as in the
		/// whole-object mappings that pass "". In that case a null entity becomes "".
		/// </summary>
		private static object GetConcatenatedEntityField(string entity, string field) => string.IsNullOrWhiteSpace(field) ? entity ?? "" : entity + "." + field;
	}
}
