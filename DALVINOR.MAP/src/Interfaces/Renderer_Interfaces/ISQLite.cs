/*
 * Abstraction returning an SQLiteAsyncConnection, so callers never open the database connection
 * themselves.
 */
using SQLite;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
  public interface ISQLite
  {
    #region Public Methods and Operators

    SQLiteAsyncConnection GetConnection();

    #endregion
  }
}
