/// <summary>
/// Adds nothing to BaseService and runs its inherited event loop unchanged.
/// </summary>
class DataService : BaseService
{
    public DataService()
    {

    }
}
