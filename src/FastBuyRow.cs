using UnityEngine;

namespace FastBuy
{
    /// <summary>Marks the mod's own row so it is never copied from again.</summary>
    public class FastBuyRow : MonoBehaviour
    {
        /// <summary>
        /// The template row this copy was made from. AlreadyInjected compares against it.
        /// </summary>
        public Transform Source;
    }
}
