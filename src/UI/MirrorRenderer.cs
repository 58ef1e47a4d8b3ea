/*
 * Forwards drag events from the mirror's draggable item to its MirrorSystem.
 */
using Scrpts.UI.Drag___Drop_System;
using UnityEngine;

namespace Scrpts.UI
{
    public class MirrorRenderer : SystemRendererHandler
    {
        [SerializeField] private MirrorSystem system;

        /// <summary>
        /// On pick-up the system is told first and the mirror is moved after; on drop the mirror is
        /// moved first and the system then saves and notifies lasers.
        /// </summary>
        public override void OnPickUp()
        {
            system.OnPickUp();
            base.OnPickUp();
        }

        public override void OnDrag()
        {
            base.OnDrag();
        }

        public override void OnDropDown()
        {
            base.OnDropDown();
            system.OnDropDown();
        }

        protected override void UpdatePosition()
        {
            base.UpdatePosition();
            // Each cached position is converted to world space and pushed to the mirror.
            system.UpdatePosition(GetActuallyPosition());
        }
    }
}
