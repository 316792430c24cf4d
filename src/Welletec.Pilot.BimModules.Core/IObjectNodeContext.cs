/*
 * Exposes one object node's identifier and its attribute values, keyed by name, read-only.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimModules.Core;

// Контекст текущего элемента
public interface IObjectNodeContext
{
    Guid ObjectNodeId { get; }
    IReadOnlyDictionary<string, object> Attributes { get; }
}
