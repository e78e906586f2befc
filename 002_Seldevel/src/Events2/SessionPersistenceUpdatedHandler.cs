/*
 * Void callback that receives the session persistence update arguments as its one parameter.
 */
using Seldevel.Persistence;

namespace Events2;

public delegate void SessionPersistenceUpdatedHandler(ISessionPersistenceUpdateArgs args);
