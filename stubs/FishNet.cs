// Stand-in for FishNet, the game's networking library: a networked behaviour and a synced value.
namespace FishNet.Object
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>True on the host, where the server runs.</summary>
        public bool IsServerInitialized { get; set; }
    }
}

namespace FishNet.Object.Synchronizing
{
    public class SyncVar<T>
    {
        public T Value { get; set; }
    }
}
