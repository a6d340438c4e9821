/*
 * A sealed exception with no members of its own, which lets catch clauses tell it apart from other
 * exceptions.
 */
namespace MeltaRo;

internal sealed class SyncUserCancelException : Exception
{
}
