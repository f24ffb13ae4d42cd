/*
 * Direction of a synchronization: pull and push, pull only, or push only.
 */
namespace PribeVio.Ignite.Synchronization.Client;

public enum SynchronizationOperation
{
    PullAndPush,
    Pull,
    Push
}
