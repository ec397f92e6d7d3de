/**
 * Module base
 */
using UnityEngine;

namespace Batch.Internal
{
    /// <summary>
    /// Keeps the given Bridge for subclasses; the internal constructor restricts subclassing to
    /// this assembly.
    /// </summary>
    public abstract class ModuleBase
    {
        internal Bridge bridge;

        internal ModuleBase(Bridge _bridge)
        {
            this.bridge = _bridge;
        }
    }
}
