/*
 * Returns the machine's current local time, DateTime.Now, through IDateTimeProvider.
 */
namespace CituInfra.Modules;

public class DateTimeProvider : IDateTimeProvider
{
    public DateTime GetNow()
    {
        return DateTime.Now;
    }
}
