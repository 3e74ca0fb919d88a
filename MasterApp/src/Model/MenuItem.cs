namespace MasterApp.Model
{
}
