/*
 * Holds a database handle and a priority number as plain state; the setters store values without
 * checks and the getters return them unchanged.
 */
using GalrozaOne.Dbm;

internal sealed class DbmSession
{
    private IDbm _database;
    private int _priority;

    public IDbm GetDatabase() => _database;

    public void SetDatabase(IDbm database)
    {
        _database = database;
    }

    public int GetPriority() => _priority;

    public void SetPriority(int priority)
    {
        _priority = priority;
    }
}
