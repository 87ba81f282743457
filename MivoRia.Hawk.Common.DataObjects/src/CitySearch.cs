namespace MivoRia.Hawk.Common.DataObjects
{
  using System.Data.Linq.Mapping;

  using MivoRia.Hawk.Common.Interfaces;
  using MivoRia.Hawk.Common.Interfaces.DataObjects;

  /// <summary>
  /// No Table attribute, so this type maps query results such as a city search rather than a table
  /// of its own.
  /// </summary>
  public class CitySearch : IDataObject
  {
    /// <summary>
    /// Always reports -1 and discards writes, so rows of this type carry no change-log key.
    /// </summary>
    public long ChangeLogId
    {
      get
      {
        return -1;
      }

      set
      {
      }
    }

    /// <summary>
    /// Gets or sets the Id
    /// </summary>
    /// <value>Uniquely identifies a city</value>
    [Column( Name = "id", DbType = "INT", CanBeNull = false )]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets the country name
    /// </summary>
    /// <value>Country name</value>
    [Column( Name = "country_name", DbType = "NVARCHAR(255)", CanBeNull = false )]
    public string CountryName { get; set; }

    /// <summary>
    /// Gets or sets the state name
    /// </summary>
    /// <value>State name if applicable</value>
    [Column( Name = "state_name", DbType = "NVARCHAR(255)", CanBeNull = true )]
    public string StateName { get; set; }

    /// <summary>
    /// Gets or sets the city name
    /// </summary>
    /// <value>Name of the city</value>
    [Column( Name = "city_name", DbType = "NVARCHAR(255)", CanBeNull = false )]
    public string CityName { get; set; }
  }
}
