/*
 * Marker component: colliders on its object can stop laser beams.
 */
using UnityEngine;

namespace Scrpts.UI
{
    public class NonReflectiveObject : MonoBehaviour
    {
    }
}
