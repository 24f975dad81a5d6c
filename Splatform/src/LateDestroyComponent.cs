using System;
using UnityEngine;

namespace Splatform
{
    /// <summary>
    ///     Forwards the destruction of its game object to an ILateDestroyComponent.
    /// </summary>
    public class LateDestroyComponent : MonoBehaviour
    {
        /// <summary>
        /// Holds the object that receives the destroy notice. It stays null until SetComponent is
        /// called.
        /// </summary>
        private ILateDestroyComponent m_component;

        /// <summary>
        ///     Set the destroy component.
        /// </summary>
        /// <param name="component"></param>
        /// <exception cref="ArgumentNullException">Thrown if component is null.</exception>
        internal void SetComponent(ILateDestroyComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException();
            }

            m_component = component;
        }

        /// <summary>
        ///     Give the component to our interface to clean up.
        /// </summary>
        private void OnDestroy()
        {
            // If no component was set, the object is destroyed without any forwarding.
            if (m_component == null)
            {
                return;
            }

            m_component.OnLateDestroy();
        }
    }
}
