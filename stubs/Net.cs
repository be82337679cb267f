// Stand-in for XNA's Microsoft.Xna.Framework.Net (Xbox LIVE network sessions), which MonoGame
// lacks. It holds only what the game names; no session is ever created or joined.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer
    {
    }

    public class NetworkSession : IDisposable
    {
        public List<NetworkGamer> AllGamers { get; } = new List<NetworkGamer>();

        public void Dispose()
        {
        }
    }

    public class PacketWriter
    {
    }

    public class PacketReader
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }
}
