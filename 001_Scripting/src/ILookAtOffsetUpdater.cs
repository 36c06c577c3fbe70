/*
 * Role that returns a look-at offset vector from the per-character update context.
 */
using UnityEngine;

public interface ILookAtOffsetUpdater
{
    Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context);
}
