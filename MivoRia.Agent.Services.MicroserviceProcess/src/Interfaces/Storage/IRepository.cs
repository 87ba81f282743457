namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage
{
  /// <summary>
  /// Stores and looks up values using criteria objects built around an expression of type TExpr.
  /// </summary>
  public interface IRepository<TExpr, TValue>
  {
    /// <summary>
    /// Store a generic value.
    /// </summary>
    /// <param name="criteria">Storage key and context instance.</param>
    /// <param name="data">Generic data value to store.</param>
    RepositoryStorageResult Store( IRepositoryCriteria<TExpr> criteria, TValue data );

    /// <summary>
    /// Fetch a generic value.
    /// </summary>
    /// <param name="criteria">Callback function to perform search match on each candidate instance to fetch.</param>
    /// <param name="data">Generic data value found at the first occurence of a match.</param>
    /// <returns>True if match found; false otherwise.</returns>
    bool TryGet( IRepositoryCriteria<TExpr> criteria, out TValue data );

    /// <summary>
    /// Remove a stored value if it exists.
    /// </summary>
    /// <param name="criteria">Storage key and context instance.</param>
    /// <returns>True if value was removed; false if not found.</returns>
    bool TryRemove( IRepositoryCriteria<TExpr> criteria );
  }

  /// <summary>
  /// Tells whether Store created a new entry or replaced an existing one.
  /// </summary>
  public enum RepositoryStorageResult
  {
    Added,
    Updated
  }
}
