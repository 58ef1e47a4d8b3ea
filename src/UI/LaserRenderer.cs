using Scrpts.UI.Drag___Drop_System;
using UnityEngine;

namespace Scrpts.UI
{
    /// <summary>
    /// Forwards drag events from the UI item to its LaserSystem.
    /// </summary>
    public class LaserRenderer : SystemRendererHandler
    {
        [SerializeField] private LaserSystem system;

        public override void OnPickUp()
        {
            // The laser clears its beam and its record before the base caches the position.
            system.OnPickUp();
            base.OnPickUp();
        }

        public override void OnDropDown()
        {
            // Base runs first so the laser starts its beam from the position cached at drop.
            base.OnDropDown();
            system.OnDropDown();
        }

        protected override void UpdatePosition()
        {
            base.UpdatePosition();
            system.UpdatePosition(GetActuallyPosition());
        }
    }
}
