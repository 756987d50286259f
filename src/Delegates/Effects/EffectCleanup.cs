using System;
using System.Collections.Generic;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// The reverts of the timed effects now running, by cleanup key: each effect registers its
    /// revert in Start and completes it in Stop.
    /// </summary>
    public static class EffectCleanup
    {
        #region Fields

        private static readonly Dictionary<string, Action> m_reverts = new Dictionary<string, Action>();

        #endregion
        #region Methods

        public static void Register(string key, Action revert)
        {
            m_reverts[key] = revert;
        }

        /// <summary>Runs the revert registered under the key, once.</summary>
        public static void Complete(string key)
        {
            if (m_reverts.TryGetValue(key, out Action revert))
            {
                m_reverts.Remove(key);
                revert();
            }
        }

        #endregion
    }
}
