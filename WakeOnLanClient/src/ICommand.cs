/*
 * Declares a command contract that carries a CommandInfo and reports failures as CommandError
 * string messages.
 */
using System;

namespace WakeOnLanClient
{
    internal interface ICommand
    {
        CommandInfo CommandInfo { get; set; }

        event EventHandler<string> CommandError;
    }
}
