/*
 * A single event, LoginSuccessful, whose payload is typed only as Object.
 */
using System;

namespace PribeVio.TESSALink.ViewModels.Login
{
    public interface ILoginViewModel
    {
        event Action<Object> LoginSuccessful;
    }
}
