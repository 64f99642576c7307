/*
 * Runs a flow from G configuration, returning T results directly or via start, statistics and
 * stop.
 */
namespace CituInfra.Flows;

public interface IFlow<T, G>
{
    T Execute(G flowConfigurations);

    void Start(G flowConfigurations);

    T GetStatistics(TimeSpan waitTime);

    void Stop(G flowConfig);

    public void ResetDriver();
}
