/*
 * Declares the call that fetches this server's raw configuration reply and result code.
 */
using System;

namespace VALNENIX.Configuration
{
    public interface IImaComValnenixServer
    {
        int GetValnenixServerData(out Byte[] serverData);
    }
}
