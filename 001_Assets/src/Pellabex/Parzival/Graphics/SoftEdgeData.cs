/*
 * Unity asset that holds an array of integer lists and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    public class SoftEdgeData : ScriptableObject
    {
        public List<int>[] hardEdgeVertices;
    }
}
