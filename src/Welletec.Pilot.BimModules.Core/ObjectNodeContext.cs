/*
 * Stores a node's identifier and attributes, set once in the constructor.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimModules.Core;

public class ObjectNodeContext : MarshalByRefObject, IObjectNodeContext
{
    public Guid ObjectNodeId { get; }
    public IReadOnlyDictionary<string, object> Attributes { get; }

    public ObjectNodeContext(Guid nodeId, IReadOnlyDictionary<string, object> attributes)
    {
        this.ObjectNodeId = nodeId;
        // Keeps the caller's dictionary by reference, so later changes to it show through here.
        this.Attributes = attributes;
    }
}
