/*
 * Declares a contract for an object that performs a parameterless Wakeup action.
 */
namespace WakeOnLanClient
{
    internal interface IWakeCommand
    {
        void Wakeup();
    }
}
