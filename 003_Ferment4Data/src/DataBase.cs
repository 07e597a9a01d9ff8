/*
 * Gives every data class a new client from DataManager.GetDb.
 */
using SqlSugar;

namespace Ferment4Data
{
    public class DataBase
    {
        protected static SqlSugarClient GetDb()
        {
            return DataManager.GetDb();
        }
    }
}
