using SQLite;

namespace MasterApp.Data
{
    /// <summary>
    /// Each platform project implements this and registers it with the dependency service.
    /// </summary>
    public interface IDatabaseConnection
    {
        //Interface for definig how we want to create our connection.
        //It will be defined in each Xamarin.Android and iOS platform
        SQLiteConnection DbConnection();
    }
}
